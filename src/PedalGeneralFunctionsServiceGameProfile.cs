/*
 * Builds a command buffer holding the advanced collection, the pedal group and the set-profile
 * subcommand, with the 16 GUID bytes copied from index 3. It sends the buffer and waits for the
 * reply.
 */
using System;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.DAO;

public partial class PedalGeneralFunctionsService
{
    /// <summary>Stores the game profile's id in the pedals, which answer with the id they keep.</summary>
    private void SetGameProfileID(Guid profileID)
    {
        var data = new byte[DAO.BufferSize];
        data[0] = (byte)RenroTorDeviceCollection.Advanced;
        data[1] = (byte)RenroTorDeviceSubCommand.USB_GROUP_PEDAL;
        data[2] = (byte)PedalsApplicationSettings.USB_GROUP_SET_GAME_PROFILE_ID;
        profileID.ToByteArray().CopyTo(data, 3);

        var result = DAO.SendDataWithReturn(data);
        // Status is at byte 0 and the echoed GUID at bytes 2..17. A failure or a mismatched id
        // logs an error and leaves currentProfileGuid unchanged.
        if (result == null || result[0] != (byte)HIDCommunicationResult.OK || new Guid(result.Skip(2).Take(16).ToArray()) != profileID)
        {
            ErrorInformer.AddErrorWithTrace($"Setting the game profile id {profileID} on the pedals failed");
            return;
        }

        pedal.currentProfileGuid = profileID;
    }
}
