using QuavaVex.RenroTorDevices.DataObjects;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Utils;

namespace Assets.Race_Hub_Scripts.Services.Analog
{
    /// <summary>
    /// The analog service of a pedal set, which also reads its live inputs and whether its clutch
    /// pedal is connected.
    /// </summary>
    public class PedalAnalogService : AnalogService
    {
        private readonly RenroTorPedal _pedal;

        public PedalAnalogService(SafeFileHandleDAOExtended DAO, AnalogSettings deviceAnalogSettings, RenroTorPedal pedal) : base(DAO, deviceAnalogSettings)
        {
            _pedal = pedal;
        }

        /// <summary>Asks for the live inputs; asked every frame, so only the latest request waits.</summary>
        public void GetAnalogInputsWithAction()
        {
            DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, () =>
            {
                byte[] inputs = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetAnalogInputsDataPackage(), 0);
                if (inputs != null && inputs[0] == (byte)HIDCommunicationResult.OK)
                {
                    _pedal.SetAnalogInputs(inputs);
                }
            });
        }

        public void GetPeripheralConnectionState()
        {
            DAO.AddToQueue(() =>
            {
                byte[] state = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetPeripheralStateDataPackage(), 0);
                if (state != null && state[0] == (byte)HIDCommunicationResult.OK)
                {
                    _pedal.ClutchConnected = state[2] != 0;
                }
            });
        }
    }
}
