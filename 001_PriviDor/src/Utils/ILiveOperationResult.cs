using System.Collections.Generic;

namespace PriviDor.Utils
{
    /// <summary>
    /// The result of a OneDrive request: the raw JSON and its parsed form.
    /// </summary>
    public interface ILiveOperationResult
    {
        string RawResult { get; }
        IDictionary<string, object> Result { get; }
    }
}
