namespace ELRITOR.Model.HibiscusModels;

public class ValueAndTypeSignal
{
	public uint																		IdSignal { get; set; } 															//id      //0x01FB1000 = 01 FB 	1000
	public double																	Value { get; set; } 															//value
	public byte																		TypeData { get; set; }															//тип данных   // f 0x60 s 0x76  d 0x66
	public byte																		QualitySignal { get; set; }														//качество сигнал   //2 dovtorno 1 nedovtorno
	public ulong																	TimeStampElritor { get; set; }             										
	public ulong																	TimeStamp101 { get; set; }                                                      
	public byte																		ReasonCode { get; set; }
	public byte EventType { get; set; }
	public bool																		IsIec101Signal = false;                                                                   
}
