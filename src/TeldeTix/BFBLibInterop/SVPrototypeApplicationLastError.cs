using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace TeldeTix.BFBLibInterop {
    /// <summary>
    /// The last error raised by the prototype app, with functions to log it.
    /// </summary>
    public struct SVPrototypeApplicationLastError {
        /// <summary>
        /// Field order and types must match the native error struct, because Marshal.PtrToStructure
        /// copies it field by field.
        /// </summary>
        public IntPtr CodeString;
        /// <summary>The content of the last error raised by the prototype app.</summary>
        public IntPtr Message;
        public IntPtr Context;
        public IntPtr Trace;

        /// <summary>
        /// Releases the native error record. The pointer is passed by ref, so the caller's own
        /// variable goes to the native side.
        /// </summary>
        [DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationFreeLastError")]
        private static extern SVPrototypeApplicationResultCode SVPrototypeApplicationFreeLastError(ref IntPtr lastError, IntPtr app);

        /// <summary>
        /// Logs the current error in the prototype app as an error in Unity's debug log and then
        /// frees the data associated with the error.
        /// </summary>
        public static void LogAndFree(ref IntPtr lastErrorPtr) {
            // For errors not tied to an app instance. It passes a zero app handle to the native
            // free call.
            LogAndFree(IntPtr.Zero, ref lastErrorPtr);
        }

        /// <summary>
        /// Logs the current error in the prototype app as an error in Unity's debug log and then
        /// frees the data associated with the error.
        /// </summary>
        public static void LogAndFree(IntPtr appHandle, ref IntPtr lastErrorPtr) {
            // A zero pointer means no error is pending, so nothing is logged and nothing is freed.
            if(lastErrorPtr != IntPtr.Zero) {
                SVPrototypeApplicationLastError lastError = (SVPrototypeApplicationLastError)
                    Marshal.PtrToStructure(lastErrorPtr, typeof(SVPrototypeApplicationLastError));

                // Message is read without a zero check. Context and Trace may be zero and are then
                // treated as null.
                string message = (string)(SVString)Marshal.PtrToStructure(lastError.Message, typeof(SVString));
                string context = lastError.Context == IntPtr.Zero ? null :
                    (string)(SVString)Marshal.PtrToStructure(lastError.Context, typeof(SVString));
                string trace = lastError.Trace == IntPtr.Zero ? null :
                    (string)(SVString)Marshal.PtrToStructure(lastError.Trace, typeof(SVString));

                // The chain picks the most detailed format for whichever strings are present. A
                // null or empty string counts as absent.
                if(!string.IsNullOrEmpty(trace) && !string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(context)) {
                    Debug.LogError("BFBLib raised error\nMessage:\n\t" + message + "\nContext:\n\t" + context + "\n" + trace + "\n");
                }
                else if(!string.IsNullOrEmpty(trace) && !string.IsNullOrEmpty(message)) {
                    Debug.LogError("BFBLib raised error: " + message + "\n" + trace + "\n");
                }
                else if(!string.IsNullOrEmpty(trace) && !string.IsNullOrEmpty(context)) {
                    Debug.LogError("BFBLib raised error\nContext:\n\t" + context + "\n" + trace + "\n");
                }
                else if(!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(context)) {
                    Debug.LogError("BFBLib raised error\nMessage:\n\t" + message + "\nContext:\n\t" + context);
                }
                else if(!string.IsNullOrEmpty(message)) {
                    Debug.LogError("BFBLib raised error: " + message);
                }
                else if(!string.IsNullOrEmpty(context)) {
                    Debug.LogError("BFBLib raised error. Context: " + context);
                }
                else if(!string.IsNullOrEmpty(trace)) {
                    Debug.LogError("BFBLib raised error\n" + trace + "\n");
                }
                else {
                    Debug.LogError("BFBLib raised error");
                }

                // Freeing comes last because the strings above were read from native memory that
                // this call releases.
                SVPrototypeApplicationFreeLastError(ref lastErrorPtr, appHandle);
            }
        }
    }
}
