/*
 * Recomputes an incident's Q from its base rate and up to two dependent property values.
 */
namespace zennoren.BaseClasses
{
    public static class IIncidentExtentions
    {
         public static void UpdateQ(this IIncident incident)
        {
            // For example, Qrate 1e-4 with dependent values 2 and 3 gives Q = 6e-4. The second
            // factor applies only when the first property is set.
            incident.Q = incident.Qrate;
            if (incident.PropertyOnWhichDepends != null)
            {
                incident.Q *= incident.PropertyOnWhichDepends.Value;
                if (incident.PropertyOnWhichDependsEx != null)
                    incident.Q *= incident.PropertyOnWhichDependsEx.Value;
            }
        }
    }
}
