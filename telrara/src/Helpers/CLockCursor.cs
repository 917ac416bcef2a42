using System;
using telrara.Model;

namespace telrara.Helpers
{
    /// <summary>
    /// using (CLockCursor.Lock(model.Cursor)) { ... }: the cursor keeps its object until the scope ends.
    /// </summary>
    public static class CLockCursor
    {
        public static IDisposable Lock(CCursor cursor)
        {
            if (cursor == null)
                return new CDisposableAction(() => { });
            lock (cursor)
                cursor.LockCount++;
            return new CDisposableAction(() =>
            {
                lock (cursor)
                    if (cursor.LockCount > 0)
                        cursor.LockCount--;
            });
        }
    }
}
