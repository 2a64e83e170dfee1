/*
 * Loads and saves POS and serial printer settings as JSON files. The constructor calls
 * LoadSettings once, which reads each file only if its settings are still null and the file
 * exists. SettingsIO deserializes with DataContractJsonSerializer and returns null on any failure,
 * which leaves the matching property null. Saving serializes to memory first, then overwrites the
 * target file.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using PrinterDTO2.Settings;
using NLog;

namespace EldaRex.Settings
{
    public class SettingsManager
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Any exception from loading is logged and swallowed, so a constructed manager may have
        /// either or both settings null.
        /// </summary>
        public SettingsManager(string posPrinterSettingsPath, string serialPrinterSettingsPath)
        {
            try
            {
                LoadSettings(posPrinterSettingsPath, serialPrinterSettingsPath);
            }
            catch (Exception ex)
            {
                _log.Error("Error SettingsManager - SettingManger ", ex);
            }
        }

        public PosPrinterSettings PosPrinterSettings { get; private set; }

        public SerialPrinterSettings SerialPrinterSettings { get; private set; }

        public void LoadSettings(string posPrinterSettingsPath, string serialPrinterSettingsPath)
        {
            // Settings that loaded successfully are not reread on later calls, even if the file
            // changed; a missing path is skipped without logging.
            if (PosPrinterSettings == null && File.Exists(posPrinterSettingsPath))
                LoadPosSettings(posPrinterSettingsPath);
            if (SerialPrinterSettings == null && File.Exists(serialPrinterSettingsPath))
                LoadSerialSettings(serialPrinterSettingsPath);
        }

        public bool LoadSerialSettings(string s)
        {
            try
            {
                _log.Debug("Loading Serial settings from " + s);
                // LoadFromFile returns null on error, which leaves the settings null and returns false.
                SerialPrinterSettings = SettingsIO.LoadFromFile(new SerialPrinterSettings(), s)
                    as SerialPrinterSettings;
                return SerialPrinterSettings != null;
            }
            catch (Exception ex)
            {
                _log.Error("Error LoadSerialSettings - SettingManger ", ex);
                return false;
            }
        }

        public bool LoadPosSettings(string s)
        {
            try
            {
                _log.Debug("Loading Pos settings from " + s);
                PosPrinterSettings = SettingsIO.LoadFromFile(new PosPrinterSettings(), s) as PosPrinterSettings;
                // False means the read or parse failed, and SettingsIO has already logged it.
                return PosPrinterSettings != null;
            }
            catch (Exception ex)
            {
                _log.Error("Error LoadPosSettings - SettingManger ", ex);
                return false;
            }
        }

        public static bool SavePrinterSettings(PosPrinterSettings toSave, string targetPosSettingsPath)
        {
            return SettingsIO.SaveToFile(toSave, targetPosSettingsPath);
        }
        public static bool SaveSerialSettings(SerialPrinterSettings toSave, string targetSerialSettingsPath)
        {
            return SettingsIO.SaveToFile(toSave, targetSerialSettingsPath);
        }
    }


    static class SettingsIO
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The obj argument only supplies the type for the serializer; it is replaced by the
        /// deserialized object, so its own values are discarded rather than merged.
        /// </summary>
        internal static object LoadFromFile(object obj,string file)
        {
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
                using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Setting the length to the file size lets the single Read fill the
                        // stream's internal buffer directly, and the position stays at 0 for
                        // ReadObject.
                        ms.SetLength(fileStream.Length);
                        fileStream.Read(ms.GetBuffer(), 0, (int)fileStream.Length);
                        obj = ser.ReadObject(ms);
                    }

                }
                return obj;
            }
            catch (Exception ex)
            {
                // Callers treat the null return as failure; the exception itself is only logged.
                Log.Error("Error LoadFromFile - SettingsIO ", ex);
                return null;
            }
        }

        internal static bool SaveToFile(object obj, string file)
        {
            try
            {
                // Serializing into memory first means a serialization error throws before the
                // target file is opened, leaving it unchanged.
                using (MemoryStream stream1 = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
                    ser.WriteObject(stream1, obj);
                    // Truncating an existing file clears its old content, so shorter JSON leaves
                    // no trailing bytes from the previous save.
                    using (FileStream stream2 = File.Open(file, File.Exists(file) ? FileMode.Truncate : FileMode.OpenOrCreate))
                    {
                        stream1.WriteTo(stream2);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error SaveToFile - SettingsIO ", ex);
                return false;
            }


        }

    }
}
