using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace BLELib
{
    public partial class BleAPI
    {
        /// <summary>
        /// Pairs with the opened device through custom pairing; the pairing request is answered by
        /// handlerPairingReq with PIN "0". _authenticated is set only when the device ends up paired
        /// (Disconnect unpairs it again). It works from _device alone, so a missing _service is fine.
        /// </summary>
        private async Task AuthenticateAsync()
        {
            _authenticated = false;
            try
            {
                DeviceInformationCustomPairing customPairing = _device.DeviceInformation.Pairing.Custom;
                customPairing.PairingRequested += handlerPairingReq;
                DevicePairingResult result = await customPairing.PairAsync(DevicePairingKinds.ProvidePin);
                customPairing.PairingRequested -= handlerPairingReq;
                _authenticated = result.Status == DevicePairingResultStatus.Paired
                    || result.Status == DevicePairingResultStatus.AlreadyPaired;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
