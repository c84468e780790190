/*
 * Holds one survey setting as a name/value pair, plus a comparer that matches settings by name
 * alone.
 */
using System;
using System.Collections.Generic;
using TordeRia;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class SurveySetting
  {
    public string SurveyId { get; set; }
    public string Setting { get; set; }
    public string Value { get; set; }
  }

  public class SurveySettingComparer : IEqualityComparer<SurveySetting>
  {
      /// <summary>
      /// Equality ignores SurveyId and Value, so two entries with the same Setting count as
      /// duplicates; a null Setting makes GetHashCode throw.
      /// </summary>
      public bool Equals(SurveySetting x, SurveySetting y)
      {
          Ensure.ArgumentNotNull(x, "x");
          Ensure.ArgumentNotNull(y, "y");
          return x.Setting == y.Setting;
      }

      public int GetHashCode(SurveySetting obj)
      {
          Ensure.ArgumentNotNull(obj, "obj");
          return obj.Setting.GetHashCode();
      }
  }
}
