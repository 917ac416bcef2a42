/*
 * Holds an old and a new Eyeshot entity, both null until set.
 */
using devDept.Eyeshot.Entities;

namespace zennoren.MessageArgs
{
    public class EyeshotEntityReplaceArgs
    {
        public Entity OldEntity = null;
        public Entity NewEntity = null;
    }
}
