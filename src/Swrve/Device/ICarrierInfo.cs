/*
 * Contract for reading a device carrier's name, ISO country code and code.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Swrve.Device
{
    public interface ICarrierInfo
    {
        string GetName();
        string GetIsoCountryCode();
        string GetCarrierCode();
    }
}
