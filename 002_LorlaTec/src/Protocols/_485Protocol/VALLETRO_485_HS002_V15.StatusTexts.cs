/*
 * Turns single status bytes into localized, comma-separated text. Each method tests fixed bit
 * masks in a set order, appends the resource string for each set bit plus a comma, then tidies the
 * separators. If no tested bit is set, it returns the "None" resource instead. The methods share
 * no state; they read only ResourceManager.Current, so the text follows its current language.
 */
using Autofac;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Model;
using System;
using System.IO.Ports;
using UnitsNet;
using UnitsNet.Units;

namespace LorlaTec.Protocols._485Protocol
{
	public partial class VALLETRO_485_HS002_V15 : RS485Protocal
	{

		/// <summary>
		/// Tests only bit 3 and bit 0; other bits are ignored. For example, 0x09 yields the
		/// HostSlave text followed by the CHGOC text.
		/// </summary>
		private string GetWarning2Str(byte v)
		{
			string result = "";
			if ((v & 8) == 8)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("HostSlave") + ",");
			}
			if ((v & 1) == 1)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",");
			}
			if (!string.IsNullOrEmpty(result))
			{
				// Replace collapses a doubled comma, which appears when a resource text itself
				// ends in a comma. TrimEnd then strips the final separator.
				result = result.Replace(",,", ",").TrimEnd(',');
			}
			// This check runs after trimming. So a result made only of commas, as when every
			// matched resource text is empty, also falls back to None.
			if (result == string.Empty)
			{
				result = ResourceManager.Current.GetStringResourceByKey("None");
			}
			return result;
		}
		/// <summary>
		/// Texts come out from the highest tested bit to the lowest. For example, 0x0C gives the
		/// OTW text and then the UVW text.
		/// </summary>
		private string GetWarning1Str(byte v)
		{
			string result = "";
			// Bits 6, 5 and 0 are not read.
			if ((v & 128) == 128)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",");
			}
			if ((v & 16) == 16)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("UTW") + ",");
			}
			if ((v & 8) == 8)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("OTW") + ",");
			}
			if ((v & 4) == 4)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("UVW") + ",");
			}
			if ((v & 2) == 2)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("OVW") + ",");
			}
			if (!string.IsNullOrEmpty(result))
			{
				result = result.Replace(",,", ",").TrimEnd(',');
			}
			if (result == string.Empty)
			{
				result = ResourceManager.Current.GetStringResourceByKey("None");
			}
			return result;
		}
		/// <summary>
		/// Tests bits 5, 4, 3 and 0 only. For example, 0x21 yields TripUnit,CHGOC and 0x06 yields
		/// None.
		/// </summary>
		private string GetProtect2Str(byte v)
		{
			string result = "";
			if ((v & 32) == 32)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("TripUnit") + ",");
			}
			if ((v & 16) == 16)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("MOSError") + ",");
			}
			if ((v & 8) == 8)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("SystemError") + ",");
			}
			if ((v & 1) == 1)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("CHGOC") + ",");
			}
			if (!string.IsNullOrEmpty(result))
			{
				result = result.Replace(",,", ",").TrimEnd(',');
			}
			if (result == string.Empty)
			{
				result = ResourceManager.Current.GetStringResourceByKey("None");
			}
			return result;
		}
		private string GetProtect1Str(byte v)
		{
			string result = "";
			// Same bit layout as the warning byte, with the protection keys; e.g. 0x82 yields the
			// DSGOC and OVP texts.
			if ((v & 128) == 128)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("DSGOC") + ",");
			}
			if ((v & 16) == 16)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("UTP") + ",");
			}
			if ((v & 8) == 8)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("OTP") + ",");
			}
			if ((v & 4) == 4)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("UVP") + ",");
			}
			if ((v & 2) == 2)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("OVP") + ",");
			}

			if (!string.IsNullOrEmpty(result))
			{
				result = result.Replace(",,", ",").TrimEnd(',');
			}
			if (result == string.Empty)
			{
				result = ResourceManager.Current.GetStringResourceByKey("None");
			}
			return result;
		}
		/// <summary>
		/// The text is built only from the top four bits of v2. For example, v2 = 0xC0 yields the
		/// ForbidCHG and ForbidDSG texts, and v2 = 0x0F yields None.
		/// </summary>
		private string GetChargeCMDStr(byte v1, byte v2)
		{
			string result = "";
			if ((v2 & 128) == 128)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("ForbidCHG") + ",");
			}
			if ((v2 & 64) == 64)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("ForbidDSG") + ",");
			}
			if ((v2 & 32) == 32)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("CompulsionCHG1") + ",");
			}
			if ((v2 & 16) == 16)
			{
				result += (ResourceManager.Current.GetStringResourceByKey("CompulsionCHG2") + ",");
			}
			if (!string.IsNullOrEmpty(result))
			{
				result = result.Replace(",,", ",").TrimEnd(',');
			}
			if (result == string.Empty)
			{
				result = ResourceManager.Current.GetStringResourceByKey("None");
			}
			return result;
		}
	}
}
