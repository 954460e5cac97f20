namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>A typed command value. No member of it is used yet.</summary>
    public class NiceType
    {
    }
}
