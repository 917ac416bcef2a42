/*
 * Marks the file-name view as creatable by always returning true.
 */
using telrara.Views;

namespace zennoren.Views
{
    class CFileNameZennoRenView : CFileNameView
    {
		public override bool isCreatable()
		{
			return true;
		}
	}
}
