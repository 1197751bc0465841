/*
 * Scoped cleanup for native memory used in string marshaling: marshal_context keeps a list of
 * objects and, when disposed, disposes and drops each IDisposable entry. UnicodeStringHolder
 * copies a managed string into global memory and hands its address to the caller. NativeBuffer
 * passes its pointer to Module1.Free. Both free their memory from a finalizer if they are never
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void ReleaseAll()
        {
            LinkedListNode<object> node = _clean_up_list.First;
            while (node != null)
            {
                // Next is read before Remove because removing a node clears its links, which would
                // stop the walk after the first disposal; entries that are not IDisposable stay in
                // the list.
                LinkedListNode<object> next = node.Next;
                IDisposable disposable = node.Value as IDisposable;
                if (disposable != null)
                {
                    _clean_up_list.Remove(node);
                    disposable.Dispose();
                }
                node = next;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseAll();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class NativeBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        ~NativeBuffer()
        {
            Dispose(false);
        }

        private unsafe void FreeBuffer()
        {
            Module1.Free((void*)_ptr);
        }

        /// <summary>
        /// Both branches hand _ptr to Module1.Free, so explicit disposal and finalization free the
        /// same pointer in the same way.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (_ptr == null)
            {
                return;
            }
            if (disposing)
            {
                Module1.Free((void*)_ptr);
            }
            else
            {
                FreeBuffer();
            }
            _ptr = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class UnicodeStringHolder : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe UnicodeStringHolder(char** _to_object, string _from_object)
        {
            // The string is copied as UTF-16 into memory from AllocHGlobal, and that address is
            // written through _to_object; the caller's pointer is valid only until this holder is
            // disposed or finalized.
            IntPtr ip = Marshal.StringToHGlobalUni(_from_object);
            _ip = ip;
            *_to_object = (char*)_ip.ToPointer();
        }

        ~UnicodeStringHolder()
        {
            Dispose(false);
        }

        private void FreeString()
        {
            // Zeroing _ip after freeing turns a second Dispose or a later finalizer run into a
            // no-op.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
                _ip = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            FreeString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
