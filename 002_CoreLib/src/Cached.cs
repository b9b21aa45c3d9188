/*
 * Lazily builds a reference value with the supplied delegate on the first read of Data, an
 * implicit conversion or a call to Load, and returns the stored result afterwards; Reload clears
 * the flag and loads again.
 */
using System;

namespace CoreLib
{
    public class Cached<T> where T : class
    {
        private bool triggered =false;
        private T item;
        private Func<T> del;
        public bool IsLoaded
        {
            get { return this.triggered; }
        }

        public Cached(Func<T> del)
        {
            this.del = del;
        }

        public T Data 
        { 
            get
            {   
                this.Load();
                return item;
            }
            set { this.item = value; }
        }

        public void Load()
        {
            lock(this)
            {
                if (!triggered)
                {
                    // The flag is set before the delegate runs, so if the delegate throws, the
                    // value stays null and later reads don't call it again until Reload.
                    triggered = true;

                    item = del();
                }
            } 
        }
        
        public void Reload()
        {
            triggered = false;
            this.Load();
        }

        public static implicit operator T(Cached<T> cache)
        {
            return cache.Data;
        }
    }
}
