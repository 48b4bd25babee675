/*
 * Keeps objects in a linked list. On disposal it calls Dispose on each one that implements
 * IDisposable, in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
   internal class marshal_context: IDisposable
   {
      internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();
      
      public marshal_context()
      {
      }
      
      /// <summary>
      /// An empty list skips the loop at once, and entries that are not IDisposable are passed
      /// over. Entries stay in the list afterwards.
      /// </summary>
      void ReleaseCleanUpList()
      {
         IDisposable dispose;
         LinkedList<object>.Enumerator enumerator;
         
         enumerator = _clean_up_list.GetEnumerator();
         if (enumerator.MoveNext())
         do
         {
            dispose = enumerator.Current as IDisposable;
            {
             if (dispose != null)
               dispose.Dispose();
            }
         }while (enumerator.MoveNext());
      }

      protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
      {
       if (A_0)
          ReleaseCleanUpList();
      }
      
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
