/*
 * Object type with an empty default name that is always creatable.
 */
using telrara.Objects;
using System.CodeDom;

namespace zennoren.Controls.Dialogs
{
    class CMyQimObject : CObject
    {
        public override string getDefaultName() => "";
        public override bool isCreatable() => true;
    }
}
