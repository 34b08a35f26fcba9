/*
 * Feeds hand-built byte buffers to the protocol record types and checks what their getters return,
 * then builds a register request and checks its bytes. Every reply sits at a nonzero start offset
 * and is read with SetData(data, Offset), so a reader that ignored the offset would see the zero
 * prefix instead. Expected values follow from the bytes each test writes, and the rest of each
 * buffer stays zero.
 */
using System;
using System.Text;
using DorreLin.Client;
using Xunit;

namespace DorreLin.Tests
{
    /// <summary>
    /// The records that read the server's replies and lay out the register request, at the
    /// offsets of the protocol.
    /// </summary>
    public class RecordTests
    {
        /// <summary>
        /// This is where each record starts within its buffer; it is nonzero so that offset
        /// handling is exercised.
        /// </summary>
        const int Offset = 8;

        [Fact]
        public void LineStatusReadsTheFieldsAtTheirOffsets()
        {
            var data = new byte[Offset + 200];
            // Two ranges are set to 1 first, and single bytes are overridden below, so the
            // overrides must stay after these loops.
            for (int i = 0; i <= 5; i++) data[Offset + i] = 1;
            for (int i = 13; i <= 24; i++) data[Offset + i] = 1;
            data[Offset + 5] = 0;                   // application status
            data[Offset + 16] = 0;                  // camera temperature
            data[Offset + 12] = 1;                  // system alarm
            // The remaining manual time is written as the bitwise complement of 124, high byte at
            // 25 and low byte at 26. The assertion expects it to show as [2:04], since 124 seconds
            // is 2 minutes and 4 seconds.
            ushort raw = unchecked((ushort)~124);
            data[Offset + 25] = (byte)(raw >> 8);
            data[Offset + 26] = (byte)raw;
            data[Offset + 29] = 1;                  // manual mode held by this client
            data[Offset + 30] = 2;                  // line alarm
            data[Offset + 108] = 2;                 // manual mode
            data[Offset + 109] = 3;                 // sector index
            data[Offset + 110] = 1;                 // max alarm
            data[Offset + 124] = 2;                 // spot alarm
            // BitConverter writes the floats in the machine's byte order, unlike the two-byte
            // value above, which is laid out high byte first by hand.
            BitConverter.GetBytes(12.34f).CopyTo(data, Offset + 144);
            BitConverter.GetBytes(-3f).CopyTo(data, Offset + 148);

            var status = new TDIAS_FDSSCL_LINE_STATUS();
            status.SetData(data, Offset);

            Assert.Equal(ErrorState.Error, status.GetErrorStateSumSystem());
            Assert.Equal(ErrorState.Error, status.GetErrorStateSumCam());
            Assert.Equal(ErrorState.OK, status.GetErrorStateSumLine());
            Assert.Equal(AlarmState.PreAlarm, status.GetAlarmStateSumSystem());
            Assert.Equal(AlarmState.MainAlarm, status.GetAlarmStateSumLine());
            Assert.Equal(AlarmState.MainAlarm, status.GetAlarmStateSumSector());
            Assert.Equal(Mode.MANU_MODE_INT, status.GetOperationMode());
            Assert.True(status.GetManuModeFromThisClient());
            // The index 3 written at 109 is expected to show as position 4.
            Assert.Equal("4", status.GetTourPositionString());
            // The expected text is built with string.Format, so its decimal separator follows the
            // current culture; 12.34 is expected rounded to one decimal, 12.3.
            Assert.Equal(string.Format("{0:F1}°/{1:F1}°", 12.3, -3.0), status.GetSNKPositionString());
            Assert.Equal(" [2:04]", status.GetRemainingManuTimeStr());
        }

        [Fact]
        public void LineStatusShowsNoRemainingTimeWhenTheServerSendsNone()
        {
            var status = new TDIAS_FDSSCL_LINE_STATUS();
            status.SetData(new byte[Offset + 200], Offset);
            // With a zero-filled buffer the remaining-time text is empty rather than a time.
            Assert.Equal("", status.GetRemainingManuTimeStr());
        }

        [Fact]
        public void LineConfigReadsFlagsNameAndSectorNames()
        {
            // The buffer is sized past the two 40-byte name slots at 96 and 136, with 256 bytes to
            // spare.
            var data = new byte[Offset + 96 + 2 * 40 + 256];
            data[Offset + 4] = 2;                   // maps
            data[Offset + 12] = 1;                  // swivel head
            data[Offset + 17] = 1;                  // visual camera
            Encoding.UTF8.GetBytes("Kiln 1").CopyTo(data, Offset + 25);
            data[Offset + 95] = 2;
            Encoding.UTF8.GetBytes("North").CopyTo(data, Offset + 96);
            Encoding.UTF8.GetBytes("South").CopyTo(data, Offset + 136);

            var config = new TDIAS_FDSSCL_LINE_CONFIG_GET();
            config.SetData(data, Offset);

            Assert.Equal(2, config.bAppNumMaps);
            Assert.True(config.bLineWithSNK);
            Assert.True(config.bLineWithVisCam);
            Assert.False(config.bLineWithPanorama);
            Assert.Equal("Kiln 1", config.LineName);
            // Each name is read from its 40-byte slot, and the zero bytes after it are not part of
            // the string.
            Assert.Equal(new[] { "North", "South" }, config.SectorNames);
        }

        [Fact]
        public void InterfacesCountTheEnabledLinesFromByte720()
        {
            var data = new byte[Offset + 756];
            // Bytes 720 and 722 are nonzero and 721 is zero. The value 5 counts as enabled just as
            // 1 does, so the count is 2 and index 1 is off.
            data[Offset + 720] = 1;
            data[Offset + 722] = 5;
            var interfaces = new TDIAS_FDSSCL_APP_INTERFACES();
            interfaces.SetData(data, Offset);

            Assert.Equal(2, interfaces.GetNumLines());
            Assert.True(interfaces.GetIsEnabled(0));
            Assert.False(interfaces.GetIsEnabled(1));
            Assert.True(interfaces.GetIsEnabled(2));
        }

        [Fact]
        public void RegisterReplyReadsServerNameAndUserLevel()
        {
            var data = new byte[Offset + 33];
            Encoding.UTF8.GetBytes("Plant A").CopyTo(data, Offset);
            // The user level sits right after the 32-byte name field, whose unused bytes stay
            // zero.
            data[Offset + 32] = 1;
            var reply = new TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT_RET();
            reply.SetData(data, Offset);

            Assert.Equal("Plant A", reply.GetServerName());
            Assert.Equal(1, reply.GetUserLevel());
        }

        [Fact]
        public void RegisterRequestLaysOutNameIdTokenAndPlatform()
        {
            var request = new TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT("Tablet", 0x01020304, "tok", true);
            Assert.True(request.GetData(out byte[] data));

            // The 296 bytes hold a 32-byte name, a 4-byte id at 32, the token field from 36 up to
            // 291 and the platform flag at 292.
            Assert.Equal(296, data.Length);
            Assert.Equal("Tablet", Encoding.UTF8.GetString(data, 0, 6));
            Assert.Equal(0, data[6]);
            // The id 0x01020304 is stored low byte first.
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, data[32..36]);
            Assert.Equal("tok", Encoding.UTF8.GetString(data, 36, 3));
            // True as the last constructor argument sets byte 292 to 1.
            Assert.Equal(1, data[292]);
        }

        [Fact]
        public void RegisterRequestRefusesANameOver32Bytes()
        {
            var request = new TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT(new string('x', 33), 1, "", false);
            // A 33-byte name does not fit the 32-byte field, so GetData returns false.
            Assert.False(request.GetData(out _));
        }
    }
}
