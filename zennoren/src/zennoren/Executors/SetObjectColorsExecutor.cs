/*
 * Reads a list of ColorInfo entries from the query and treats each entry's ColorName as an object
 * class name. It writes the entry's Argb integer into the Color property of every object of that
 * class. After all entries are applied, it asks the viewport to regenerate field points and then
 * to invalidate, in that order.
 */
using System.Collections.Generic;
using telrara.Data;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;
using telrara.Helpers;

namespace zennoren.Executors
{
  public class SetObjectColorsExecutor : CExecutor
  {
    public override void initialize()
    {
      base.initialize ();
      
      addOperationCode ( (int)zennoren.Info.ZennoRenQueryCode.APPLY_OBJECT_COLORS_TO_ALL_OBJECTS );
    }
    
    public override bool isCreatable()
    {
      return true;
    }
    
    public override void execute(IQuery query)
    {
      if(query == null)
        return ;
      
      // Without an ObjectColors parameter the method returns early and neither viewport message is
      // sent, while an empty list still sends both.
      IEnumerable<ColorInfo> objectColors = query.getParameter("ObjectColors", (IEnumerable<ColorInfo>)null);
      
      if(objectColors == null)
        return ;
      
      foreach(ColorInfo colorInfo in objectColors)
      {
        List<IObject> objects = _model.getObjectsByClassNames ( new List<string>() 
                                                       { colorInfo.ColorName } );
        
        int levelColor = colorInfo.Argb;
        foreach ( IObject obj in objects )
        {
          obj.IsChangeNotificationEnabled = false;
          
          obj.setPropertyValue ( "Color", levelColor );
            
          obj.IsChangeNotificationEnabled = true;
        }
      }
      
      telrara.Buses.MessageBus.sendMessage ( (int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_REGEN_FIELDPOINTS,
                                         null );
      telrara.Buses.MessageBus.sendMessage ( (int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE,
                                         null );
    }
  }
}
