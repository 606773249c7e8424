/*
 * Declares the handler signature for process-creation events carrying CreateProcessEventArgs.
 */
namespace TortaTec.Diagnostics {
        public delegate void CreateProcessEventHandler(object source, CreateProcessEventArgs args);
}
