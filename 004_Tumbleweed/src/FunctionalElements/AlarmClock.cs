/*
 * Alarm clock block that holds a start and an end time of day. It writes both times into the
 * device bytecode after the base record and saves them as XML attributes in TimeSpan text form.
 * Editing, copying and loading all go through the property setters. Those setters raise the
 * changing and changed notifications only when the value really differs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("budilnik.htm")]
	class AlarmClock : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Будильник"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Будильник"; } }

		public override FunctionID FunctionID { get { return FunctionID.AlarmClock; } }

		/// <summary>
		/// Backing field for the start time. The constructor sets it to zero, and the setter below
		/// guards it with change notifications.
		/// </summary>
		TimeSpan startTimePoint;
		public TimeSpan StartTimePoint
		{
			get { return startTimePoint; }
			set
			{
				if (value != startTimePoint)
				{
					// The changing notification goes out before the field is overwritten, so a
					// listener on the entity still sees the old value.
					DiagramEntity.NotifyPropertyChanging("StartTimePoint");
					startTimePoint = value;
					NotifyPropertyChanged("StartTimePoint");
				}
			}
		}

		TimeSpan endTimePoint;
		public TimeSpan EndTimePoint
		{
			get { return endTimePoint; }
			set
			{
				if (value != endTimePoint)
				{
					DiagramEntity.NotifyPropertyChanging("EndTimePoint");
					endTimePoint = value;
					NotifyPropertyChanged("EndTimePoint");
				}
			}
		}

		const string StartTimePointAttributeName = "StartTimePoint";
		const string EndTimePointAttributeName = "EndTimePoint";

		public AlarmClock(DiagramAlarmClockViewModel parent) : base(parent)
		{
			startTimePoint = new TimeSpan(0, 0, 0, 0, 0);
			endTimePoint = new TimeSpan(0, 0, 0, 0, 0);
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

			// Each time is written as hours, minutes and seconds as bytes, then milliseconds as a
			// short. TimeSpan.Hours covers only 0 to 23, so any day part is not written:
			// 1.02:03:04.005 goes out as 2, 3, 4, 5.
			bytecode.Add((byte)startTimePoint.Hours);
			bytecode.Add((byte)startTimePoint.Minutes);
			bytecode.Add((byte)startTimePoint.Seconds);
			bytecode.Add((short)startTimePoint.Milliseconds);

			bytecode.Add((byte)endTimePoint.Hours);
			bytecode.Add((byte)endTimePoint.Minutes);
			bytecode.Add((byte)endTimePoint.Seconds);
			bytecode.Add((short)endTimePoint.Milliseconds);

			// One trailing false flag ends the record after the two time points.
			bytecode.AddAsByte(false);
		}

		public override void CopyTo(FunctionalElement obj)
		{
			// The base state is copied first. The two times are then rebuilt from their tick
			// counts through the setters, so the target raises its notifications.
			base.CopyTo(obj);
			((AlarmClock)obj).StartTimePoint = new TimeSpan(StartTimePoint.Ticks);
			((AlarmClock)obj).EndTimePoint = new TimeSpan(EndTimePoint.Ticks);
		}

		public override XElement ToXElement(XElement xelement)
		{
			xelement = base.ToXElement(xelement);

			// TimeSpan.ToString uses the constant format, for example "01:30:00", and
			// TimeSpan.Parse in FromXElement reads that format back.
			xelement.SetAttributeValue(StartTimePointAttributeName, startTimePoint.ToString());
			xelement.SetAttributeValue(EndTimePointAttributeName, endTimePoint.ToString());

			return xelement;
		}

		public override void FromXElement(XElement xelement)
		{
			base.FromXElement(xelement);

			var xstarttimepoint = xelement.Attribute(StartTimePointAttributeName);
			// If an attribute is missing, the current value is kept, which is zero for a new
			// block.
			if (xstarttimepoint != null)
			{
				StartTimePoint = TimeSpan.Parse(xstarttimepoint.Value);
			}

			var xendtimepoint = xelement.Attribute(EndTimePointAttributeName);
			if (xendtimepoint != null)
			{
				EndTimePoint = TimeSpan.Parse(xendtimepoint.Value);
			}
		}

	}
}
