/*
 * Contract for building the rotation and target-temperature script trees, where a null sensor
 * leads the implementation to read both sensors.
 */
using Selnovik.TeleshakeAcUsb.Scripting;

namespace Selnovik.TeleshakeAcUsb.CompositeCommands
{
    public interface ICompositeCommandFactory
    {
        IScriptElement GetRotationCommand(int rotation);
        IScriptElement GetTargetTemperatureCommand(
            double targetTemperature,
            int repeatTemperatureMeasurement,
            int? sensor = null
        );
    }
}
