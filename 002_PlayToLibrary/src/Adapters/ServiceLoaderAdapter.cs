/*
 * Wraps one UpnpLoaderRT behind IServiceLoader. Load creates it and keeps the LoadSvc result, and
 * Unload calls UnLoadSvc only when that kept result is zero.
 */
using PlayToLibrary.Interface;
using PlayToRT;
using System.Security;

namespace PlayToLibrary.Adapters
{
    internal class ServiceLoaderAdapter : IServiceLoader
    {
        [SecuritySafeCritical]
        private UpnpLoaderRT _runtime;
        private int _loadSvcError = -1;
        [SecuritySafeCritical]
        public int Load(string path)
        {            
            _runtime = new UpnpLoaderRT();
            _loadSvcError = _runtime.LoadSvc(path);
            return _loadSvcError;
        }

        [SecuritySafeCritical]
        public int Unload()
        {
            // Stays -1 when Load was never called or returned nonzero, so Unload then skips the
            // runtime call.
            int result = -1; 
            if (_loadSvcError == 0)
            {
                result = _runtime.UnLoadSvc();
            }
            return result;
        }
    }
}
