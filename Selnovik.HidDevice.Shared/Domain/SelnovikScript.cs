/*
 * A named script with a description, whose content is kept as a serialized string whose format is
 * not fixed here. Id is set only through the full constructor.
 */
namespace Selnovik.HidDevice.Shared.Domain
{
    public class SelnovikScript
    {
        public int Id { get; private set; }

        public string Name { get; set; }

        public string SerializedData { get; set; }

        public string Description { get; set; }

        public SelnovikScript()
        {
        }

        public SelnovikScript(int id, string name, string serializedData, string description)
        {
            Id = id;
            Name = name;
            SerializedData = serializedData;
            Description = description;
        }
    }
}
