/*
 * Wraps a Live SDK operation result so it can be used through the ILiveOperationResult interface.
 */
using System.Collections.Generic;
using Microsoft.Live;

namespace PriviDor.Utils
{
    public class LiveOperationResultAdapter : ILiveOperationResult
    {
        private LiveOperationResult adapted;

        public LiveOperationResultAdapter(LiveOperationResult real)
        {
            adapted = real;
        }

        
        /// <summary>
        /// Both properties read through to the wrapped result on each access.
        /// </summary>
        public string RawResult
        {
            get { return adapted.RawResult; }
        }

        
        public IDictionary<string, object> Result
        {
            get { return adapted.Result; }
        }
    }
}
