/*
 * Runs a supplied action from the finalizer, when the garbage collector reclaims this instance.
 */
using System;

namespace DallaRia.Common
{
    public sealed class Destructor
    {
        private Action _action;


        public Destructor(Action action)
        {
            _action = action;
        }


        ~Destructor()
        {
            _action();
            _action = null;
        }
    }
}
