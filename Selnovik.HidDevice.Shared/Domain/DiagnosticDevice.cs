/*
 * Identifies a diagnostic device by numeric id, display name and path; unlike the other domain
 * classes here, its Id is publicly settable.
 */
namespace Selnovik.HidDevice.Shared.Domain
{
    public class DiagnosticDevice
    {
        public int Id { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }

        public DiagnosticDevice()
        {
        }

        public DiagnosticDevice(int id, string name, string path)
        {
            Id = id;
            Name = name;
            Path = path;
        }

    }
}
