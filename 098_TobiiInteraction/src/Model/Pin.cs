/*
 * Pins an object with a pinned GC handle so its address stays fixed; the generic subclass returns
 * that object with its static type.
 */
namespace Tobii.Interaction.Model
{
    internal class Pin : ScopedGCHandle
    {
        public Pin(object obj) : base(obj, true)
        {
        }

        public static Pin<TObject> Create<TObject>(TObject obj)
        {
            return new Pin<TObject>(obj);
        }
    }

    internal class Pin<TObject> : Pin
    {
        internal Pin(TObject obj) : base(obj)
        {
        }

        public TObject Object
        {
            get { return (TObject) base.Object; }
        }
    }
}
