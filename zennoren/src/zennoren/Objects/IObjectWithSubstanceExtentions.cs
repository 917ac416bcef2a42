/*
 * Runs calculation steps over the incident children of a substance-holding object and deletes
 * those children. CalculateIncidents calculates incidents one after another and, at the first
 * IExternalIncident, joins a barrier shared by all objects through the static ApparatesCountdown
 * and TaskCompletionSource, which must be set up before the objects start.
 * PrepareCalculationPointsForIncidents walks the same children without the barrier, and
 * ClearEventsTree removes them with a single DELETE_OBJECT query. Both calculation walks update a
 * progress dialog per incident and stop with an exception on cancellation.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using System;
using System.Linq;
using System.Threading.Tasks;
using telrara.Objects;
using telrara.Controls.Dialogs.ParallelProgressDialog;
using telrara.Executors;
using telrara.Buses;
using System.Threading;

namespace zennoren.Objects
{
    public static class IObjectWithSubstanceExtentions
    {
        /// <summary>
        /// Completed when ApparatesCountdown reaches zero, releasing every object waiting at its
        /// external incident; it is shared by all objects, so each run needs a fresh one, since
        /// SetResult on a completed source throws.
        /// </summary>
        public static TaskCompletionSource<bool> TaskCompletionSource;
        /// <summary>
        /// Number of objects yet to reach the barrier; each CalculateIncidents call decrements it
        /// once with Interlocked, either at its first external incident or in finally.
        /// </summary>
        public static int ApparatesCountdown;

        public static async Task CalculateIncidents(
          this IObjectWithSubstance me,
          CancellationToken cancellationToken
          )
        {
            var counted = false;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var incidents = me.getChildsCast<IIncident>();

                using (var progress = ParallelProgressDialog.NewProgress(
                  $"{me.getName()}...",
                  incidents.Count))
                {
                    foreach (var incident in incidents)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        progress.Caption =
                          $"{me.getName()}. {incident.getName()}...";

                        // Example with three objects and the countdown at 3: A reaches its
                        // external incident, drops it to 2 and waits; B has none, finishes and
                        // drops it to 1 in finally; C reaches its external incident, hits 0 and
                        // completes the source, so A and C go on to calculate.
                        if (incident is IExternalIncident)
                        {
                            // Set before the decrement so that finally does not decrement a second
                            // time.
                            counted = true;
                            if (Interlocked.Decrement(ref ApparatesCountdown) == 0)
                                TaskCompletionSource.SetResult(true);

                            await TaskCompletionSource.Task;
                            await ((ICalculatingObject) incident)
                              .Calculate(cancellationToken);

                            progress.Inc();
                            // Returns after the first external incident, so incidents after it in
                            // the list are not calculated by this call.
                            return;
                        }
                        else
                        {
                            await ((ICalculatingObject) incident)
                              .Calculate(cancellationToken);

                            progress.Inc();
                        }
                    }
                }
            }
            finally
            {
                // Runs when no external incident has taken the decrement, including on cancellation
                // or failure, so each object decrements exactly once.
                if (!counted && Interlocked.Decrement(ref ApparatesCountdown) == 0)
                    TaskCompletionSource.SetResult(true);
            }
        }

    /// <summary>
    /// Prepares calculation points on the shared mesh for each incident child, one at a time in
    /// list order; it takes no part in the countdown.
    /// </summary>
    public static async Task PrepareCalculationPointsForIncidents(
      this IObjectWithSubstance me,
      CalculationMesh calcMesh,
      CancellationToken cancellationToken)
    {
            cancellationToken.ThrowIfCancellationRequested();
            var incidents = me.getChildsCast<IIncident>();
            var incidentsCount = incidents.Count;

            using (var progress = ParallelProgressDialog.NewProgress(
              $"{me.getName()}...",
              incidentsCount))
            {
                foreach (var incident in incidents)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    progress.Caption =
                      $"{me.getName()}. {incident.getName()}...";

                    await ((ICalculatingObject) incident)
                      .PrepareCalculationPoints(calcMesh, cancellationToken);

                    progress.Inc();
                }
            }
        }

        public static void ClearEventsTree(
          this IObjectWithSubstance objectWithSubstance
          )
        {
            // Only children that are IIncident are collected; other children stay in place.
            var children = objectWithSubstance.getChildsCast<IObject>()
              .Where(x => x is IIncident)
              .ToList();

            // Deletion goes through DELETE_OBJECT without a dialog and without undo, and the cursor
            // stays where it is. With no incidents, nothing is sent.
            if (children.Count > 0)
            {
                var executor = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                executor.setParameter("IsShowQueryDialog", false);
                executor.setParameter("IsChangeCursorAfterDeleting", false);
                executor.setParameter("Objects", children);

                executor.setParameter("IsLockUndo", true);
                MessageBus.sendQuery(executor);
            }
        }

        /// <summary>
        /// Clears this object's incidents, then those of each IObjectWithSubstance from
        /// GetAllChildsCast, sending one delete query per object that has incidents.
        /// </summary>
        public static void ClearEventsTreeWithChilds(
          this IObjectWithSubstance objectWithSubstance
          )
        {
            objectWithSubstance.ClearEventsTree();
            foreach (var child in objectWithSubstance.GetAllChildsCast<IObjectWithSubstance>())
            {
                child.ClearEventsTree();
            }
        }

    }
}
