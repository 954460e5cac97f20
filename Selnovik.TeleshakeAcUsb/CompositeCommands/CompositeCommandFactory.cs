/*
 * Assembles ready-made script trees from short command names, one for setting a rotation and one
 * for reaching a target temperature. Each tree is a root element with no command of its own, whose
 * children are the steps in order. A step that repeats carries further steps as its own children.
 * The temperature tree gets its read steps from a helper that adds one or two reads depending on
 * the sensor argument.
 */
using Selnovik.TeleshakeAcUsb.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnovik.TeleshakeAcUsb.CompositeCommands
{
    public class CompositeCommandFactory : ICompositeCommandFactory
    {
        /// <summary>
        /// Sets the rotation, then runs two steps with parameter 1 and delays of 5000 and 10000 ms.
        /// It finishes with a node set to 1800 loops whose single child carries a 1000 ms delay.
        /// </summary>
        public IScriptElement GetRotationCommand(int rotation)
        {
            return new ScriptElement
            {
                Children = new List<ScriptElement>
                {
                    new ScriptElement
                    {
                        SelectedCommand = "SSR",
                        Parameters = $"{rotation}"
                    },
                    new ScriptElement
                    {
                        SelectedCommand = "ACE",
                        Parameters = "1",
                        DelayInMilliseconds = 5000
                    },
                    new ScriptElement
                    {
                        SelectedCommand = "ASE",
                        Parameters = "1",
                        DelayInMilliseconds = 10000
                    },
                    new ScriptElement
                    {
                        SelectedCommand = "RCS",
                        DelayInMilliseconds = 10,
                        Loops = 1800,
                        Children = new List<ScriptElement>
                        {
                            new ScriptElement
                            {
                                SelectedCommand = "RSR",
                                DelayInMilliseconds = 1000
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The first and third steps send the same command with 0 and then 1 around the step that
        /// sets the temperature. The final node has no command, loops repeatTemperatureMeasurement
        /// times with a 1000 ms delay, and receives its reads from ReadTemperature.
        /// </summary>
        public IScriptElement GetTargetTemperatureCommand(
            double targetTemperatureInput,
            int repeatTemperatureMeasurement,
            int? sensor = null)
        {
            // Convert.ToSingle narrows the double to float before it is formatted into the
            // parameter text.
            var temperature = Convert.ToSingle(targetTemperatureInput);

            var result = new ScriptElement
            {
                Children = new List<ScriptElement>
                {
                    new ScriptElement
                    {
                        SelectedCommand = "ATE",
                        Parameters = "0",
                        DelayInMilliseconds = 10
                    },
                    new ScriptElement
                    {
                        SelectedCommand = "STT",
                        Parameters = $"{temperature}"
                    },
                    new ScriptElement
                    {
                        SelectedCommand = "ATE",
                        Parameters = "1",
                        DelayInMilliseconds = 10
                    },
                    new ScriptElement
                    {
                        DelayInMilliseconds = 1000,
                        Loops = repeatTemperatureMeasurement
                    }
                }
            };

            // Last() picks the looping node, which only has children once ReadTemperature has
            // added them.
            var targetTemperatureNode = result.Children.Last();

            // Each read step gets a 20 ms delay.
            ReadTemperature(sensor, targetTemperatureNode, 20);

            return result;
        }

        private void ReadTemperature(int? sensor, ScriptElement node, int delayInMilliseconds)
        {
            // With no sensor given, reads for sensor 0 and then sensor 1 are both added.
            if (sensor == null)
            {
                node.Children.Add(new ScriptElement
                {
                    SelectedCommand = "RAT",
                    Parameters = "0",
                    DelayInMilliseconds = delayInMilliseconds
                });
                node.Children.Add(new ScriptElement
                {
                    SelectedCommand = "RAT",
                    Parameters = "1",
                    DelayInMilliseconds = delayInMilliseconds
                });
            }
            else
            {
                switch (sensor.Value)
                {
                    case 0:
                        node.Children.Add(new ScriptElement
                        {
                            SelectedCommand = "RAT",
                            Parameters = "0",
                            DelayInMilliseconds = delayInMilliseconds
                        });
                        break;
                    case 1:
                        node.Children.Add(new ScriptElement
                        {
                            SelectedCommand = "RAT",
                            Parameters = "1",
                            DelayInMilliseconds = delayInMilliseconds
                        });
                        break;
                    default:
                        // Any sensor other than 0 or 1 throws here, after the earlier steps are
                        // built but before the tree is returned.
                        throw new ArgumentOutOfRangeException(nameof(sensor));
                }
            }
        }
    }
}
