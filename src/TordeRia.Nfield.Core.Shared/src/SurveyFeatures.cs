/*
 * Flags enum with each feature on a distinct bit; for example, SamplingPoints | Addresses equals
 * 33.
 */
using System;

namespace TordeRia.Nfield
{
    [Flags]
    public enum SurveyFeatures
    {
        None = 0,
        SamplingPoints = 1,
        FieldworkOffices = 2,
        SamplingPointTarget = 4,
        WorkPackages = 8,
        QuotaSelection = 16,
        Addresses = 32,
        Online = 64
    }
}
