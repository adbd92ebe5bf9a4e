/*
 * Three message payload structs. Each one starts with the ENhSMData sub-message kind, followed by
 * nothing, a bool flag, or a preset id. The id is filled from the constructor's data argument.
 */
using NhBaseConfig;

namespace PellaRen
{
    public struct NhSMData
    {
        public ENhSMData SubMessage;

        public NhSMData(ENhSMData message)
        {
            SubMessage = message;
        }
    }

    public struct NhSMBoolData
    {
        public ENhSMData SubMessage;
        public bool Data;

        public NhSMBoolData(ENhSMData message, bool data)
        {
            SubMessage = message;
            Data = data;
        }
    }

    public struct NhSMPresetData
    {
        public ENhSMData SubMessage;
        public int PresetID;

        public NhSMPresetData(ENhSMData message, int data)
        {
            SubMessage = message;
            PresetID = data;
        }
    }
}
