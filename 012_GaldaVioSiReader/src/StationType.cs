namespace GaldaVio.Base
{
	/// <summary>
	/// AKA. Serial number
	/// </summary>
	public enum StationType
	{
		/// <summary>
		/// Values are explicit and not in ascending order. StationTypeHelper tests BSM8 and
		/// BSF8Ostarter directly, so renumbering those changes its results.
		/// </summary>
		SRRDongle = 33,
		SIGSMDN = 7069,
		BS12 = 6556,
		BSF3 = 32771,
		BSF4 = 32836,
		BSF5 = 33045,
		BSF7old = 33047,
		BSF6 = 33094,
		BS7SiMaster = 33159,
		BS8SiMaster = 33160,
		BSM6 = 33222,
		BSF7 = 33175,
		BSF8Ostarter = 33168,
		BSF8 = 33176,
		BSF9 = 33182,
		BS11LoopAntenna = 36249,
		BSM7 = 37271,
		BSM8 = 37272,
		BS7S = 38295,
		BS11Large = 40346,
		BS3P = 41091,
		BS7P = 45463,
		BS8P = 45464,
		BS7GSM = 47255,
		BS11 = 52635,
		// The callers' other name for the BS11 (a BS11Config with software below 700 is the
		// one that can auto send).
		BS7_P = BS11,
	}
}
