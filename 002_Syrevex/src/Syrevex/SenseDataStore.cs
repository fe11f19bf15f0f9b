/*
 * Keeps two small settings records, ScannerData and SketchfabData, as XML files under the app's
 * persistent data folder, and exposes the loaded copies through a static instance. Awake fixes the
 * file paths and then loads each record, creating and saving defaults when its file does not
 * exist. Callers change mScannerData or mSketchfabData and call the matching Serialize method to
 * save. The Deserialize methods only return what is on disk and do not assign the fields.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Syrevex
{
    /// <summary>
    /// XmlSerializer constructs the object before filling in the elements it finds, so these
    /// defaults survive for any element a saved file lacks.
    /// </summary>
    public class ScannerData
    {
        public string scannerType;
        public double distance;

        public ScannerData()
        {
            this.scannerType = "DS4";
            this.distance = 0.22;
        }
    }

    public class SketchfabData
    {
        public string accessToken;
        public string userId;
        public string apiToken;
        /// <summary>
        /// Defaults to the local time at construction.
        /// </summary>
        public DateTime accessTokenExpiration;

        public SketchfabData()
        {
            userId = string.Empty;
            apiToken = string.Empty;
            accessToken = string.Empty;
            accessTokenExpiration = System.DateTime.Now;
        }

    }


    public class SenseDataStore : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it is null until a component has awoken; when several exist, the
        /// last one to wake wins.
        /// </summary>
        public static SenseDataStore instance { get; private set; }

        public SketchfabData mSketchfabData;
        public ScannerData   mScannerData;

        private string systemPath = string.Empty;
        private string sketchfabDataFile = string.Empty;
        private string scannerDataFile = string.Empty;

        public void Awake()
        {
            SenseDataStore.instance = this;

            // The paths assume a system folder under persistentDataPath; StreamWriter does not
            // create missing folders.
            this.systemPath = Application.persistentDataPath + "/system/";

            this.sketchfabDataFile = systemPath + "SketchfabData.xml";
            this.scannerDataFile = systemPath + "ScannerData.xml";

            // The paths have to be set before the loaders run, since both read these fields.
            this.InitiazlizeSketchfabData();
            this.InitiazlizeScannerData();

        }

        /// <summary>
        /// A missing file yields defaults that are saved at once. An unreadable file leaves
        /// mScannerData null, because DeserializeScannerData logs the error and returns null.
        /// </summary>
        public void InitiazlizeScannerData()
        {
            if (false == File.Exists(scannerDataFile))
            {
                mScannerData = new ScannerData();
                SerializeScannerData();
            }
            else
            {
                mScannerData = DeserializeScannerData();
            }
        }

        public void SerializeScannerData()
        {
            if (null != mScannerData)
            {
                // The writer is opened outside the try, so a failure to create the file propagates
                // to the caller; only serializer errors are caught and logged. A null mScannerData
                // writes nothing.
                using (TextWriter tw = new StreamWriter(scannerDataFile))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ScannerData));

                        serializer.Serialize(tw, this.mScannerData);

                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be parsed.
        /// </summary>
        public ScannerData DeserializeScannerData()
        {
            ScannerData scannerData = null;

            if (File.Exists(scannerDataFile))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ScannerData));

                    using (StreamReader reader = new StreamReader(scannerDataFile))
                    {

                        scannerData = (ScannerData)serializer.Deserialize(reader);

                    }

                }
                catch (Exception e)
                {

                    Debug.Log(e.ToString());

                }
            }

            return scannerData;
        }


        /// <summary>
        /// Follows the same pattern as the scanner data, but the SketchfabData methods have no try,
        /// so read or parse errors propagate out of Awake.
        /// </summary>
        public void InitiazlizeSketchfabData()
        {
            if (false == File.Exists(sketchfabDataFile))
            {
                mSketchfabData = new SketchfabData();
                SerializeSketchfabData();
            }
            else
            {
                mSketchfabData = DeserializeSketchfabData();
            }
        }

        /// <summary>
        /// Overwrites the whole file with the current field values, and does nothing when
        /// mSketchfabData is null.
        /// </summary>
        public void SerializeSketchfabData()
        {
            if (null != mSketchfabData)
            {
                using (TextWriter tw = new StreamWriter(sketchfabDataFile))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SketchfabData));

                    serializer.Serialize(tw, this.mSketchfabData);
                }
            }
        }

        public SketchfabData DeserializeSketchfabData()
        {
            SketchfabData sketchfabData = null;

            if (File.Exists(sketchfabDataFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SketchfabData));

                using (StreamReader reader = new StreamReader(sketchfabDataFile))
                {
                    sketchfabData = (SketchfabData)serializer.Deserialize(reader);
                }
            }

            return sketchfabData;
        }
    }
}
