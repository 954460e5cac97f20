/*
 * Contract that returns device definitions, each paired with a Type, as a dictionary.
 */
namespace Selnovik.HidApi.Services.Search
{
    using System;
    using System.Collections.Generic;

    public interface IDeviceDefinitionRepository
    {
        IDictionary<DeviceDefinition, Type> Get();
    }
}
