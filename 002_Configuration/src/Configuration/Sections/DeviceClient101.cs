/*
 * Pairs a device's settings header with its list of card data elements and converts the pair to
 * and from bytes. Reading parses the header and advances the shared offset by the header's
 * computed length. It then reads ElementCount elements, choosing each element's class from its
 * first byte, and each element advances offset itself. Writing emits the header with the live
 * element count, followed by each element in list order.
 */
using DeviceConfiguration;
using Helpers;
using System;
using System.ComponentModel;
using System.Linq;

namespace Configuration.Sections
{
    public class DeviceClient101
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DeviceSettings101 DeviceSettings101 { get; set; } = new DeviceSettings101();
        public SuspendableObservableCollection<ICardDataElement> CardDataElements { get; set; } = new SuspendableObservableCollection<ICardDataElement>();

        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            // Notifications stay suspended while the collection is cleared and refilled, and they
            // resume once at the end.
            CardDataElements.SuspendNotifications();
            CardDataElements.Clear();           
            DeviceSettings101.FromByteArray(bytes, offset, 1);
            // FullLength is recomputed from the names just parsed rather than read from the stored
            // length field.
            offset += DeviceSettings101.FullLength;           
            for (int i = 0; i < DeviceSettings101.ElementCount; i++)
            {               
                // Tag 1 reads a TS element, 2 a TI element and 3 a TU element. Any other tag adds
                // nothing and leaves offset where it is.
                switch (bytes[offset])
                {
                    case 1:
                        ElementTSData tsFrame = new ElementTSData();
                        tsFrame.FromByteArray(bytes, ref offset, version);                        
                        CardDataElements.Add(tsFrame);
                        break;                  
                    case 2:
                        ElementTIData tiFrame = new ElementTIData();
                        tiFrame.FromByteArray(bytes, ref offset, version);
                        CardDataElements.Add(tiFrame);
                        break;
                    case 3:
                        ElementTUData tuFrame = new ElementTUData();
                        tuFrame.FromByteArray(bytes, ref offset, version);
                        CardDataElements.Add(tuFrame);
                        break;                    
                }
            }
            CardDataElements.ResumeNotifications();
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray(uint version = 1)
        {           
            byte[] result = DeviceSettings101.ToByteArray((ushort)CardDataElements.Count);  
            foreach (var element in CardDataElements)
            {
                result = result.Concat(element.ToByteArray(version)).ToArray();
            }                                            
            return result;
        }

        /// <summary>
        /// Builds a new collection that holds each element's CopyElement result in the same order.
        /// The source collection is not changed.
        /// </summary>
        public SuspendableObservableCollection<ICardDataElement> CloneCardData()
        {
            SuspendableObservableCollection<ICardDataElement> CardDataClone = new SuspendableObservableCollection<ICardDataElement>();
            foreach (var item in CardDataElements)
            {                
                CardDataClone.Add(item.CopyElement());
            }          
            return CardDataClone;
        }
    }
}
