/*
 * Pin holds a pinned GC handle that fixes an object in memory so its address can be passed to
 * native code. Pin<TObject> adds a typed view of the object and is created through Pin.Create.
 */
namespace Tobii.EyeX.Common.Utils
{
    public class Pin : ScopedGCHandle
    {
        public Pin(object obj)
            : base(obj, true)
        {
        }

        public static Pin<TObject> Create<TObject>(TObject obj)
        {
            return new Pin<TObject>(obj);
        }
    }

    public class Pin<TObject> : Pin
	{
		/// <summary>
		/// The constructor is internal, so code outside this assembly creates typed pins with
		/// Pin.Create.
		/// </summary>
		internal Pin(TObject obj)
            : base(obj)
        {
        }

        public new TObject Object { get { return (TObject)base.Object; } }
	}
}
