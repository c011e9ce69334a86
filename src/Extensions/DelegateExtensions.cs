/*
 * Invokes each subscriber of a delegate one at a time, logging any exception so later subscribers
 * still run.
 */
using System;
using UnityEngine;

namespace Extensions
{
    public static class DelegateExtensions
    {
        public static void SafeInvoke(this Delegate action, params object[] args)
        {
            foreach (var del in action.GetInvocationList())
            {
                try
                {
                    // Exceptions surface wrapped in TargetInvocationException.
                    del.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
