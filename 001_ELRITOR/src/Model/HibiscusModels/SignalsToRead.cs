using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRITOR.Model.HibiscusModels;

public class SignalsToRead
{
	public ushort																	TypeRange; 																						//тип регионов, номер регистра используемый в этом таком запросе
	public ushort																	ValueFirst; 																					//начальный регистр
	public ushort																	ValueCount;																						//количество считываемых регистров ОДИН РАВНО ДВУМ БАЙТАМ , Регистры нумеруются с нуля, и для получения n регистров необходимо указать номер первого регистра 0 и их количество n
	public MonitoringDevice															monitoringDevice;
	public List<ValueAndTypeSignal>														SignalValueAndTypeList = new(); // нужнен первый регистр и сколько региср
	public byte[] ToByteArray()																						//здесь делаем массив массив всех празмеров
	{
		return (new byte[0]).Concat(BitConverter.GetBytes(TypeRange).Reverse()).ToArray()
							.Concat(BitConverter.GetBytes(ValueFirst).Reverse()).ToArray()
							.Concat(BitConverter.GetBytes(ValueCount).Reverse()).ToArray();
	}

	private static ushort GetAddr(uint id) { return (ushort)((id >> 16) & 0xFFFF); }
	public void UpdateValuesInMonitoring()
	{
		Dictionary<uint, ElementTeleMonitoring> dictionary = monitoringDevice.ElementTeleMonitoringList.ToDictionary(e => e.Id, e => e);

		for (int i = 0; i < SignalValueAndTypeList.Count; i++)
		{
			ValueAndTypeSignal signal = SignalValueAndTypeList[i];

			if (dictionary.TryGetValue(signal.IdSignal, out ElementTeleMonitoring element))
			{
				element.UpdateValue(signal.Value, signal.QualitySignal);
			}
		}
	}
	public void UpdateValuesInMonitoringDevice()
	{
		Dictionary<uint, ElementTeleMonitoring> dictionary = monitoringDevice.ElementTeleMonitoringList.ToDictionary(e => e.Id, e => e);

		for (int i = 0; i < SignalValueAndTypeList.Count; i++)
		{
			ValueAndTypeSignal signal = SignalValueAndTypeList[i];

			if (dictionary.TryGetValue(signal.IdSignal, out ElementTeleMonitoring element))
			{
				element.UpdateValue(signal.Value, signal.QualitySignal ,signal.TimeStampElritor, signal.TimeStamp101, signal.ReasonCode, signal.EventType); //тут мы в канитипт Фрейм вставляем значения полученные при ответе при запросе. 
			}
		}
	}
}
