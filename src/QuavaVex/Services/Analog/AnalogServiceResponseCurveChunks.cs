using QuavaVex.Services.DAO;
using QuavaVex.Utils;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Response curves travel in chunks of points, as a whole curve does not fit one report.
    /// </summary>
    public partial class AnalogService
    {
        /// <summary>Sends points startIndex..startIndex+chunkSize-1; returns whether they were written.</summary>
        private bool SetResponseCurveChunk(int pinNum, ushort[] responseCurve, int startIndex, int chunkSize)
        {
            return DAO.SendDataNoRead(AnalogUtilPIC.CreateSetResponseCurveChunkDataPackage(pinNum, responseCurve, startIndex, chunkSize), 0);
        }

        /// <summary>Reads points startIndex..startIndex+chunkSize-1 into the curve; a failed read leaves them.</summary>
        private void GetResponseCurveChunk(ushort[] responseCurve, int pinNum, int startIndex, int chunkSize)
        {
            byte[] reply = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetResponseCurveChunkDataPackage(pinNum, startIndex, chunkSize), 0);
            if (reply == null || reply[0] != (byte)HIDCommunicationResult.OK)
            {
                return;
            }

            for (int i = 0; i < chunkSize; i++)
            {
                responseCurve[startIndex + i] = (ushort)(reply[2 + i * 2] << 8 | reply[3 + i * 2]);
            }
        }
    }
}
