using System.Collections.Generic;
using telrara.Model;

namespace telrara.Controllers
{
    /// <summary>
    /// What CMainController creates and links to the main window by name: instruments and views.
    /// </summary>
    public interface IComponent
    {
        IModel Model { get; set; }
        bool isCreatable();
        void initialize();
        List<string> getComponentNames();
        void linkWithControl(object control);
        void onCursorChanged();
    }
}
