using GaldaVio.Base;
using System;

namespace GaldaVio.Base
{
	public static class StationTypeHelper
	{
		public static bool StationGotNoBattery(StationType stationType)
		{
			if (stationType == StationType.BSM8)
			{
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Station type is checked before config class, so BSM8 and BSF8Ostarter get their own
		/// number whatever config class holds them. Unlisted classes throw.
		/// </summary>
		public static int LatestFirmware(ConfigBase config)
		{
			if (config.StationType == StationType.BSM8)
			{
				return 657;
			}

			if (config.StationType == StationType.BSF8Ostarter)
			{
				return 659;
			}

			if (config is BS11Config)
			{
				return 704;
			}

			if (config is BS789Config)
			{
				return 656;
			}

			if (config is DongleConfig)
			{
				return 450;
			}

			if (config is SiGSMConfig)
			{
				return 111;
			}

			throw new NotSupportedException("Unknown station class: " + config.GetType().ToString());
		}

		/// <summary>
		/// Only BS789Config has a value; every other config returns null.
		/// </summary>
		public static double? ChangeBatteryVoltage(ConfigBase config)
		{
			if (config is BS789Config) return 3.1;
			return null;
		}

		/// <summary>
		/// Years after its battery date that a station's battery is due for change. As with the
		/// voltage, only BS789Config has a value; every other config returns null.
		/// </summary>
		public static int? ChangeBatteryYears(ConfigBase config)
		{
			if (config is BS789Config) return 3;
			return null;
		}
	}
}
