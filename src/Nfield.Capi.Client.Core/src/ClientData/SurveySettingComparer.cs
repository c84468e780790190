/*
 * Treats two survey settings as equal when their Setting values match. Distinct, Union or a
 * HashSet using this comparer therefore keep one entry per Setting value.
 */
using System.Collections.Generic;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.ClientData
{
    public class SurveySettingComparer : IEqualityComparer<SurveySettingModel>
    {
        public bool Equals(SurveySettingModel x, SurveySettingModel y)
        {
            Ensure.ArgumentNotNull(x, "x");
            Ensure.ArgumentNotNull(y, "y");

            return x.Setting == y.Setting;
        }

        public int GetHashCode(SurveySettingModel obj)
        {
            Ensure.ArgumentNotNull(obj, "obj");

            // The hash comes from Setting alone, which matches Equals.
            return obj.Setting.GetHashCode();
        }
    }
 }
