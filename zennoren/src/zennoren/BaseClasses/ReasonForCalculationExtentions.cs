/*
 * Converts each ReasonForCalculation value into its localized display text taken from the project
 * resources.
 */
using System;
using zennoren.Properties;
namespace zennoren.BaseClasses
{
    public static class ReasonForCalculationExtentions
    {
        public static string ToLocalizedString(this ReasonForCalculation reasonForCalculation)
        {
            switch(reasonForCalculation)
            {
                case ReasonForCalculation.StandardViolation:
                    return Resources.ReasonForCalculationStandardViolation;
                case ReasonForCalculation.StandardAbsence:
                    return Resources.ReasonForCalculationStandardAbsence;
                // Any other value, including an undefined numeric cast, throws an
                // ArgumentException with no message.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
