using System;
using System.Collections.Generic;
using System.Text;

namespace DorreLin.Client
{
    // \file 
    //! Line configuration data.
    public class TDIAS_FDSSCL_LINE_CONFIG_GET
    {
        //! getting object byte[] data.
        //! \param data byte stream.
        //! \param offset begin of data.
        public void SetData(Byte[] data, int offset)
        {
            // The layout must match the sender byte for byte. It is 4 application flags, the map
            // count, 7 reserve bytes, 7 line flags, 6 reserve bytes, then the strings, the sector
            // count, the sector names and the use map.
            var index = offset;

            // Application:
            bAppWithSteuerung = System.BitConverter.ToBoolean(data, index); index++;  	// application Steuerung is active
            // ToBoolean reads one byte and treats any nonzero value as true.
            bAppWithBedienpult = System.BitConverter.ToBoolean(data, index); index++;	// application Bedienpult is active
            bAppWithUSV = System.BitConverter.ToBoolean(data, index); index++;		// application USV is active
            bAppWithFFSystem = System.BitConverter.ToBoolean(data, index); index++;	// application Flame System is active
            bAppNumMaps = data[index]; index++;				// application has number of error maps;
            // This skips the 7 application reserve bytes, so the line flags start at offset + 12.
            index += 7;
            // Line:
            bLineWithSNK = System.BitConverter.ToBoolean(data, index); index++;		// line with swiveling sensor head
            bLineWithUV_Air = System.BitConverter.ToBoolean(data, index); index++;		// line with UV air pressure
            bLineWithUV_State = System.BitConverter.ToBoolean(data, index); index++;	// line with UV operating status
            bLineWithUV_Temp = System.BitConverter.ToBoolean(data, index); index++;	// line with UV temperature
            bLineWithBB = System.BitConverter.ToBoolean(data, index); index++;		// line with furnace wall thickness
            bLineWithVisCam = System.BitConverter.ToBoolean(data, index); index++;		// line with visual camera
            bLineWithPanorama = System.BitConverter.ToBoolean(data, index); index++;	// line with panorama function
            // This skips the 6 line reserve bytes, so the line name starts at offset + 25, the
            // camera ID at + 65, the interface at + 75 and the sector count at + 95.
            index += 6;
            // get line name:
            System.Buffer.BlockCopy(data, index, szLineName, 0, 40); index += 40;
            // get cam id as string
            System.Buffer.BlockCopy(data, index, szCamIDStr, 0, 10); index += 10;
            // get cam interface as string
            System.Buffer.BlockCopy(data, index, szCamIFStr, 0, 20); index += 20;
            // set LineName
            LineName = System.Text.Encoding.UTF8.GetString(szLineName, 0, szLineName.Length).Split('\0')[0];
            // get number of sectors
            bNumSectors = data[index]; index++;
            // get sector names:
            SectorNames = new List<string>();
            // The count byte is at most 255 and 256 name buffers exist, so n stays in range. A
            // count of 0 leaves SectorNames empty. Each name takes 40 bytes, so the use map starts
            // at offset + 96 + 40 * count. For example, 3 sectors put the map at + 216 and need
            // offset + 472 bytes in data.
            for (int n = 0; n < bNumSectors; n++)
            {
                System.Buffer.BlockCopy(data, index, szSectorName[n], 0, 40); index += 40;
                // Text stops at the first NUL. Without a NUL, all 40 bytes are decoded, and a
                // multibyte character cut at the end decodes as a replacement character.
                SectorNames.Add(System.Text.Encoding.UTF8.GetString(szSectorName[n], 0, 40).Split('\0')[0]);
            }
            // get sector use map
            System.Buffer.BlockCopy(data, index, bSectorUse, 0, 256);
        }

        // application reserve
        private bool[] bAppWithReserve = new bool[7];
        // line reserve
        private bool[] bLineWithReserve = new bool[6];

        private Byte[] szLineName = new Byte[40];
        private Byte[] szCamIDStr = new Byte[10];
        private Byte[] szCamIFStr = new Byte[20];

        // number of sectors
        public Byte bNumSectors = 1;
        // sectors names
        private Byte[][] szSectorName = new Byte[256][]; // see reserve in line configuration
        // sector uses as bitmap
        private Byte[] bSectorUse = new Byte[256]; // see reserve in line configuration
        /// <summary>
        /// All 256 name buffers are allocated here so that SetData can copy into any sector index
        /// without allocating.
        /// </summary>
        public TDIAS_FDSSCL_LINE_CONFIG_GET()
        {
            for (int i = 0; i < 256; i++)
            {
                szSectorName[i] = new Byte[40];
            }
        }


        // variables not in c++ struct

        //! Linename
        public String LineName { get; set; }
        //! list of sectornames
        public List<String> SectorNames { get; set; }

        //! application has 'Steuerung'
        public Boolean bAppWithSteuerung = false;
        //! application has 'Bedienpult'
        public Boolean bAppWithBedienpult = false;
        //! application has 'USV' (uninterruptable power supply)
        public Boolean bAppWithUSV = false;
        //! application has Flame Failure System
        public Boolean bAppWithFFSystem = false;
        //! number of error maps
        public Byte bAppNumMaps = 0;
        //! line has 'Swiveling sensor head'
        public Boolean bLineWithSNK = false;
        //! line has 'UV Air pressure'
        public Boolean bLineWithUV_Air = false;
        //! line has 'UV state of operation'
        public Boolean bLineWithUV_State = false;
        //! line has 'UV temperature'
        public Boolean bLineWithUV_Temp = false;
        //! line has 'furnace wall thickness'
        public Boolean bLineWithBB = false;
        //! line has 'Visual camera'
        public Boolean bLineWithVisCam = false;
        //! line has 'Panorama view'
        public Boolean bLineWithPanorama = false;
    }
}
