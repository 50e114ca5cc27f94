/*
 * Delegate types for callbacks that take nothing, a string or an object.
 */
namespace CommonComponent
{
    public static class CallbackDefs
    {
        public delegate void VoidDelegate();
        public delegate void StringDelegate(string inStr);
        public delegate void ObjDelegate(object inObj);
    }
}
