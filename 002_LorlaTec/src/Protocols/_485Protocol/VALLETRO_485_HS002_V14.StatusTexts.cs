/*
 * Turns status bytes of this protocol class into readable, comma-separated text. Each method tests
 * fixed bits of one byte and, for each set bit, appends a localized label from the current
 * resource manager, in a fixed order from high bit to low. It then tidies the separators and falls
 * back to the "None" label. The methods share no state and need no call order.
 */
using LorlaTec.Abstract;
using System;
using System.Windows;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V14 : RS485Protocal
    {
	   /// <summary>
	   /// Only bits 0x08 and 0x01 are read, and all other bits are ignored. For example, v = 0x09
	   /// yields the HostSlave label, a comma, then the CHGOC label.
	   /// </summary>
	   private string GetWarning2Str(byte v)
	   {
		  string re = "";
		  if ((v & 0x08) == 0x08)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("HostSlave") + ",";
		  }

		  if ((v & 0x01) == 0x01)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
		  }

		  // Each label is appended with a trailing comma, so the last one is trimmed here. The
		  // Replace collapses the double comma an empty resource label would leave.
		  if (!string.IsNullOrEmpty(re))
			 re = re.Replace(",,", ",").TrimEnd(',');
		  // No bit matched, so the "None" label is returned instead of an empty string.
		  if (re == string.Empty)
			 re = Model.ResourceManager.Current.GetStringResourceByKey("None");
		  return re;
	   }

	   /// <summary>
	   /// Checks bits 0x80, 0x10, 0x08, 0x04 and 0x02, while 0x40, 0x20 and 0x01 are ignored. For
	   /// example, v = 0x06 gives the UVW label followed by the OVW label.
	   /// </summary>
	   private string GetWarning1Str(byte v)
	   {
		  string re = "";
		  if ((v & 0x80) == 0x80)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
		  }

		  if ((v & 0x10) == 0x10)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("UTW") + ",";
		  }

		  if ((v & 0x08) == 0x08)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("OTW") + ",";
		  }

		  if ((v & 0x04) == 0x04)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("UVW") + ",";
		  }

		  if ((v & 0x02) == 0x02)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("OVW") + ",";
		  }

		  if (!string.IsNullOrEmpty(re))
			 re = re.Replace(",,", ",").TrimEnd(',');
		  if (re == string.Empty)
			 re = Model.ResourceManager.Current.GetStringResourceByKey("None");
		  return re;
	   }

	   /// <summary>
	   /// Reads bits 0x20, 0x10, 0x08 and 0x01. Bit 0x01 maps to the same CHGOC label as in
	   /// GetWarning2Str.
	   /// </summary>
	   private string GetProtect2Str(byte v)
	   {
		  string re = "";
		  if ((v & 0x20) == 0x20)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("TripUnit") + ",";
		  }

		  if ((v & 0x10) == 0x10)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("MOSError") + ",";
		  }

		  if ((v & 0x08) == 0x08)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("SystemError") + ",";
		  }

		  if ((v & 0x01) == 0x01)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",";
		  }

		  if (!string.IsNullOrEmpty(re))
			 re = re.Replace(",,", ",").TrimEnd(',');
		  if (re == string.Empty)
			 re = Model.ResourceManager.Current.GetStringResourceByKey("None");
		  return re;
	   }

	   /// <summary>
	   /// Uses the same bit layout as GetWarning1Str, with protection labels in place of warning
	   /// labels.
	   /// </summary>
	   private string GetProtect1Str(byte v)
	   {
		  string re = "";
		  if ((v & 0x80) == 0x80)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",";
		  }

		  if ((v & 0x10) == 0x10)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("UTP") + ",";
		  }

		  if ((v & 0x08) == 0x08)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("OTP") + ",";
		  }

		  if ((v & 0x04) == 0x04)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("UVP") + ",";
		  }

		  if ((v & 0x02) == 0x02)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("OVP") + ",";
		  }

		  if (!string.IsNullOrEmpty(re))
			 re = re.Replace(",,", ",").TrimEnd(',');
		  if (re == string.Empty)
			 re = Model.ResourceManager.Current.GetStringResourceByKey("None");
		  return re;
	   }

	   /// <summary>
	   /// Only the upper four bits of v2 are decoded. For example, v2 = 0xC0 gives the ForbidCHG
	   /// and ForbidDSG labels.
	   /// </summary>
	   private string GetChargeCMDStr(byte v1, byte v2)
	   {
		  string re = "";
		  if ((v2 & 0x80) == 0x80)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("ForbidCHG") + ",";
		  }

		  if ((v2 & 0x40) == 0x40)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("ForbidDSG") + ",";
		  }

		  if ((v2 & 0x20) == 0x20)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1") + ",";
		  }

		  if ((v2 & 0x10) == 0x10)
		  {
			 re += Model.ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2") + ",";
		  }

		  if (!string.IsNullOrEmpty(re))
			 re = re.Replace(",,", ",").TrimEnd(',');
		  if (re == string.Empty)
			 re = Model.ResourceManager.Current.GetStringResourceByKey("None");
		  return re;
	   }
    }
}
