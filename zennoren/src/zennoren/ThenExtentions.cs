using System;

namespace zennoren
{
    public static class ThenExtentions
    {
        /// <summary>
        /// Runs the action on the object when it is not null, and returns the object.
        /// </summary>
        public static T then<T>(this T me, Action<T> action)
        {
            if (me != null) action(me);
            return me;
        }
    }
}
