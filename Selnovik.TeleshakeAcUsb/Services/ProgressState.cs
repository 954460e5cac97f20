namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>The script service's progress bookkeeping for one run.</summary>
    public class ProgressState
    {
        public int TotalInMilliseconds { get; set; }
        public int DoneInMilliseconds { get; set; }
    }
}
