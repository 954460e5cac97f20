/*
 * Concrete script step that is stored as JSON. Its parameter text is converted into a payload of
 * fixed length each time the payload is read, and Clone copies the whole subtree of steps below
 * it.
 */
using Selnovik.TeleshakeAcUsb.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnovik.TeleshakeAcUsb.Scripting
{
    public class ScriptElement : IScriptElement
    {
        public string Parameters { get; set; }

        /// <summary>
        /// Recomputed from Parameters on every access rather than stored.
        /// </summary>
        [JsonIgnore]
        public byte[] ParameterPayload => MapParameters();

        public int DelayInMilliseconds { get; set; }
        /// <summary>
        /// Defaults to 1, and the factory overrides it only for repeating nodes.
        /// </summary>
        public int Loops { get; set; } = 1;

        public string SelectedCommand { get; set; }

        [JsonIgnore]
        public bool IsCloned { get; set; }

        public IList<ScriptElement> Children { get; set; } = new List<ScriptElement>();

        /// <summary>
        /// Gives the interface a view of the same list of children, typed as IScriptElement.
        /// </summary>
        IEnumerable<IScriptElement> IScriptElement.Children => Children;

        /// <summary>
        /// Makes a deep copy: children are cloned recursively and every copy is marked IsCloned,
        /// whatever the source's own flag is.
        /// </summary>
        public object Clone()
        {
            var scriptElement = new ScriptElement
            {
                IsCloned = true,
                SelectedCommand = SelectedCommand,
                DelayInMilliseconds = DelayInMilliseconds,
                Loops = Loops,
                Parameters = Parameters
            };

            foreach (var child in Children)
            {
                scriptElement.Children.Add((ScriptElement)child.Clone());
            }

            return scriptElement;
        }

        private byte[] MapParameters()
        {
            var byteArray = new byte[TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_PAYLOAD];
            if (!string.IsNullOrEmpty(Parameters))
            {
                var b = Parameters.StringToByteArray();
                // Parameters are read as hex pairs with spaces ignored, so "01 2C" gives 0x01,
                // 0x2C and "1" gives 0x01. Text yielding more bytes than the payload length makes
                // Array.Copy throw.
                System.Array.Copy(b, 0, byteArray, 0, b.Length);
            }

            return byteArray;
        }
    }
}
