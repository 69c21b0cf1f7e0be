/*
 * Sorts a SystemException thrown during Lync initialization: IsLyncException returns true for a
 * fixed set of exception types, which startLyncClient logs and swallows, and false for the rest,
 * which it rethrows. The types are tested with is, so their subclasses match as well.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using System;
using System.AddIn;
using System.Runtime.InteropServices;

namespace LYNCClient
{
    internal class LyncModelExceptionHelper
    {
        internal static bool IsLyncException(SystemException ex)
        {
            if (ex is NotImplementedException || ex is ArgumentException || ex is NullReferenceException
                || ex is NotSupportedException || ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException 
                || ex is InvalidOperationException || ex is TypeLoadException || ex is TypeInitializationException 
                || ex is InvalidComObjectException || ex is InvalidCastException)
            {
                return true;
            }

            return false;
        }
    }
}
