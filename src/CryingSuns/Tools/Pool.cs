using System;
using System.Collections.Generic;
using System.Reflection;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Pool of reusable objects of one type (lists, queues, groups...). An object given back is emptied
    /// through its Clear() method when it has one, so that the next user gets it empty.
    /// </summary>
    public class Pool<T> where T : class, new()
    {
        /// <summary>
        /// Built on the first use of Instance.
        /// </summary>
        private static Pool<T> instance;
        /// <summary>
        /// Looked up once for each T; null when T has no public parameterless Clear.
        /// </summary>
        private static readonly Action<T> clear = FindClear();

        private readonly Stack<T> freeObjects = new Stack<T>();

        public static Pool<T> Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Pool<T>();
                }
                return instance;
            }
        }

        public static T Reserve()
        {
            return Instance.Allocate();
        }

        public static void Free(T _object)
        {
            Instance.Deallocate(_object);
        }

        /// <summary>
        /// An object taken from the pool when it holds one, a new one otherwise.
        /// </summary>
        public T Allocate()
        {
            // new T() runs outside the lock, so only the stack access is serialized.
            lock (freeObjects)
            {
                if (freeObjects.Count > 0)
                {
                    return freeObjects.Pop();
                }
            }
            return new T();
        }

        /// <summary>
        /// Empties the object and gives it back to the pool: it must not be used after.
        /// </summary>
        public void Deallocate(T _object)
        {
            if (_object == null)
            {
                return;
            }
            if (clear != null)
            {
                // Emptied outside the lock, before another caller can get it.
                clear(_object);
            }
            lock (freeObjects)
            {
                // A second Deallocate of the same object keeps one copy, so two Allocate calls
                // never get it at once. Contains walks the whole stack.
                if (!freeObjects.Contains(_object))
                {
                    freeObjects.Push(_object);
                }
            }
        }

        private static Action<T> FindClear()
        {
            MethodInfo clearMethod = typeof(T).GetMethod("Clear", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (clearMethod == null)
            {
                return null;
            }
            // Open instance delegate: the object passed to the Action is the one cleared.
            return (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), clearMethod);
        }
    }
}
