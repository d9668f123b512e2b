using System;
using System.Collections.Generic;
using System.IO;
using Trident;

namespace NnmMessaging.Features {
    /// <summary>
    /// Licensed features of one box. The file starts with the serial number of the key it was
    /// made for, then a 16-bit count of features, each a 16-bit NtiFeatureKey and a 32-bit
    /// quantity. A file made for another serial number is refused.
    /// </summary>
    public class NtiFeaturesFile {
        private string serialNo;

        public NtiFeaturesProperties Properties = new NtiFeaturesProperties();

        public NtiFeaturesFile(string serialNo) {
            this.serialNo = serialNo;
        }

        public void Decode(Stream ios, bool leaveOpen) {
            try {
                string fileSerialNo = StringByteShift.GetString(ios);
                if (fileSerialNo != serialNo) {
                    throw new InvalidDataException("The features file is not for serial number " + serialNo);
                }

                NtiFeaturesProperties properties = new NtiFeaturesProperties();
                for (int count = ByteShift.GetUint16(ios); count > 0; --count) {
                    NtiFeatureKey key = (NtiFeatureKey)ByteShift.GetUint16(ios);
                    properties.PropertiesDict[key] = new NtiFeatureQuantityVal(key, (int)ByteShift.GetUint32(ios));
                }
                Properties = properties;
            } finally {
                if (!leaveOpen) {
                    ios.Close();
                }
            }
        }
    }

    public class NtiFeaturesProperties {
        public Dictionary<NtiFeatureKey, NtiFeatureVal> PropertiesDict = new Dictionary<NtiFeatureKey, NtiFeatureVal>();
    }

    public enum NtiFeatureKey {
        SBCSIP = 1
    }

    public abstract class NtiFeatureVal {
        public NtiFeatureKey Key;

        protected NtiFeatureVal(NtiFeatureKey key) {
            Key = key;
        }
    }

    public class NtiFeatureQuantityVal : NtiFeatureVal {
        public int Quantity;

        public NtiFeatureQuantityVal(NtiFeatureKey key, int quantity) : base(key) {
            Quantity = quantity;
        }
    }
}
