/*
 * Reads a map from object class name to 3D model name out of the query and writes each model name
 * into the Override3DModel property of every object of that class. It then asks the viewport,
 * once, to recreate all of its entities. For example, an entry with key "A" and value "m" sets
 * Override3DModel to "m" on every object whose class is "A".
 */
using System.Collections.Generic;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;

namespace zennoren.Executors
{
  public class SetDefault3DModelsExecutor : CExecutor
  {
    public override void initialize()
    {
      base.initialize ();
      
      addOperationCode ( (int)zennoren.Info.ZennoRenQueryCode.APPLY_3DMODELS_TO_ALL_OBJECTS );
    }
    
    public override bool isCreatable()
    {
      return true;
    }
    
    public override void execute(IQuery query)
    {
      if(query == null)
        return ;
      
      // A missing parameter yields null through the null default, so the method returns before any
      // write or viewport message.
      Dictionary<string, string> objectTypeTo3DModel = query.getParameter("3DModels", (Dictionary<string, string>)null);
      
      if(objectTypeTo3DModel == null)
        return ;
      
      foreach(KeyValuePair<string, string> objectTypeModelPair in objectTypeTo3DModel)
      {
        string objectType = objectTypeModelPair.Key;
        string override3DModel = objectTypeModelPair.Value;
        
        IModel model = _model;
        
        List<IObject> objects = model.getObjectsByClassNames ( new List<string>() 
                                                       { objectType } );
        
        foreach ( IObject obj in objects )
        {
          // Notifications are turned off only for the single property write on each object.
          obj.IsChangeNotificationEnabled = false;
          
          obj.setPropertyValue ( "Override3DModel", override3DModel );
            
          obj.IsChangeNotificationEnabled = true;
        }
      }
      
      //send update 3D model message
      telrara.Buses.MessageBus.sendMessage ( (int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES,
                                         null );
    }
  }
}
