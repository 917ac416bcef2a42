/*
 * Recomputes event probabilities for incident trees, and then sends a model-changed message. It
 * handles only the query's CurrentObject when one is given, and otherwise every incident in the
 * model. Each tree is walked depth first from the incident's tree-element child, computing a node
 * before recursing into its children.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.TreeEvents;
using System.Collections.Generic;

namespace zennoren.Executors
{
  class UpdateEventsProbabilityExecutor : CExecutor
  {
    public override void initialize ()
    {
      base.initialize ();

      addOperationCode ( (int)zennoren.Info.ZennoRenQueryCode.UPDATE_EVENTSTREE_STATE );
    }

    public override bool isCreatable ()
    {
      return true;
    }

    public override void execute ( IQuery query )
    {
      if ( query == null )
        return;

      // When CurrentObject is set but is not an incident, nothing is computed, yet the
      // model-changed message is still sent.
      IObject obj = query.getParameter<IObject> ( "CurrentObject" );

      if ( obj != null )
        CalculateObject ( obj );
      else
        CalculateAll ();

      MessageBus.sendMessage ( telrara.Buses.MessageDefinitions.ModelChanged,
                               null );
    }

    void CalculateEventsProbability ( ITreeElement treeElement )
    {
      // A null element ends the recursion, which also covers an incident without a tree-element
      // child.
      if ( treeElement == null )
        return;

      treeElement.CalculateProbability ();
      foreach ( ITreeElement child in treeElement.getChildsCast<ITreeElement> () )
        CalculateEventsProbability ( child );
    }

    void CalculateObject ( IObject obj )
    {
      IIncident incident = obj.getObjectCast<IIncident> ();
      if ( incident != null )
        CalculateEventsProbability ( incident.getChildCast<ITreeElement> () );
    }

    void CalculateAll ()
    {
      List<IIncident> incidents = _model.getObjectsCast<IIncident> ();
      foreach ( IIncident incident in incidents )
        CalculateEventsProbability ( incident.getChildCast<ITreeElement> () );
    }
  }
}
