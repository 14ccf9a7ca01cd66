// Stand-in for the Nokia Analytics namespace, which the app imports; the analytics service is not
// rebuilt here and nothing of it is called.
namespace Nokia.Analytics
{
    /// <summary>The analytics session; nothing of it is called.</summary>
    public static class AnalyticsSession
    {
    }
}
