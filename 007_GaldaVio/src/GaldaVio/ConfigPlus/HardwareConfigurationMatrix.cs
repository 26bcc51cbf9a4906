/*
 * Builds a fixed lookup table that maps each pairing of product type and operating mode to an
 * HwConfigFlagValidity entry, then answers questions about those pairings. The private constructor
 * fills the whole table in one pass, and Instance creates that single object on first use.
 * IsOperatingModeAllowed reads one entry and runs it through a chain of checks: the pair must have
 * an entry, must not be marked as not allowed, must not be expert-only while expert mode is off,
 * and the firmware must fall within range. GetHardwareConfigFlagsValidity returns the stored entry
 * itself, or null when the pair has no row. Both lookups depend on the table being complete before
 * any caller reads it, which the constructor ensures by filling every row before Instance hands
 * the object out.
 */
using System.Collections.Generic;

using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
	/// <summary>
	/// Only Instance can create this class, because the constructor is private and the class is
	/// sealed. Every caller therefore shares the one table built on first access.
	/// </summary>
	sealed internal class HardwareConfigurationMatrix
	{
		/// <summary>
		/// Stays null until Instance is first read. After that it holds the single object whose
		/// table answers every later lookup.
		/// </summary>
		static private HardwareConfigurationMatrix _instance;

		/// <summary>
		/// Keys are product and mode pairs, compared by ProductOpModeKey's own equality and
		/// hashing. readonly only pins the dictionary reference. In the shown code, rows are added
		/// only inside the constructor and never removed.
		/// </summary>
		readonly private Dictionary<ProductOpModeKey, HwConfigFlagValidity> _configMatrix;

		/// <summary>
		/// Fills every row before the object is returned, so a pair added anywhere else would not
		/// exist for callers. Dictionary.Add throws if an equal key is already present. A
		/// duplicated pair here would therefore make the first read of Instance throw, and no table
		/// would be stored.
		/// </summary>
		private HardwareConfigurationMatrix()
		{
			// A new, empty dictionary. Every row below is added to it in order, and all rows are
			// in place before the constructor returns.
			_configMatrix = new Dictionary<ProductOpModeKey, HwConfigFlagValidity>();

			// Start of the first product block, which has fourteen rows, one per operating mode.
			// Each row passes a flag string and four integers to HwConfigFlagValidity.Parse. In
			// the DataMode row the last integer is 127, while the other rows in this block pass
			// 511. Most of the named-product blocks below repeat these strings and numbers row for
			// row, so a change meant for all of them has to be made in each block.
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-",   588, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			// The three Reserved rows in this block pass the single word notallowed instead of a
			// flag list. How that word turns into an entry is decided inside Parse.
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			// These four rows pass 588 as the first integer, as the DataMode row does. The NoCard
			// rows above pass 0 there instead.
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8, OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));


			// Same fourteen pairs and the same Parse arguments as the first block, keyed to a
			// different product type.
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 588, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.FUNKY, OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));


			// Another block identical in arguments to the first, for its own product type.
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 588, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF8a, OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));


			// Matches the first block's rows except for the Reserved1 and Reserved2 rows further
			// down.
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 588, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			// For this product, Reserved1 and Reserved2 get a short flag string instead of
			// notallowed. The result is whatever Parse builds from that string, which differs from
			// the matching rows of the neighbouring blocks.
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.Reserved1), HwConfigFlagValidity.Parse("r! a  e!  c  s", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.Reserved2), HwConfigFlagValidity.Parse("r! a  e!  c  s", 0, 0,   1, 511));

			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnect, OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));


			// Matches the first block except for its Reserved row.
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 588, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			// Here the Reserved row carries a full flag string rather than notallowed, unlike the
			// Reserved rows of the other named-product blocks.
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.Reserved), HwConfigFlagValidity.Parse("r! a! e! c  s  f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv2, OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));


			// The key is built from an integer cast to ProductType, not from a named member. A
			// lookup matches only if the caller passes a ProductType with exactly this underlying
			// value. The rows repeat the first block's arguments.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 588, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)33176), OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));


			// The rows for this product follow the first block's strings. However, the DataMode
			// row and the four rows starting at DataMode_SC_1_3 pass 656 as the first integer,
			// where the first block passes 588.
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 656, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			// These rows carry the same 656 value as this block's DataMode row.
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a2, OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));


			// This product has exactly one row. For any other mode it has no key, so
			// IsOperatingModeAllowed returns false and GetHardwareConfigFlagsValidity returns
			// null. This row's short flag string and its first integer, 659, appear nowhere else
			// in the table.
			_configMatrix.Add(new ProductOpModeKey(ProductType.BSF9a, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! e", 659, 0,   1, 511));  

			// Same arguments as the first block, keyed to another named product type.
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 588, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(ProductType.dConnectv3, OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 588, 0,   1, 511));


			// A cast-integer product key. Its arguments match the block two above, including 656
			// as the first integer in the DataMode row and the four DataMode_SC and Reserved3
			// rows.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.DataMode), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 656, 0,   1, 127));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("r! a  e  c  s- f  1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("r! a  e!  c! s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1- 2- 3- p- d  o  q-", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("r! a  e!  c  s  f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37279), OperatingMode.Reserved3), HwConfigFlagValidity.Parse("r! a  e!  c  s- f- 1  2  3  p! d  o  q-", 656, 0,   1, 511));


			// For this cast-integer product, every mode from DataMode through Reserved2 passes
			// notallowed. Its only flag-list rows are the three DataMode_SC rows and the Reserved4
			// row.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.DataMode), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			// These rows use a flag string with a g entry and no r, a, e, c, s or f entries. Their
			// integers are 0, 0, 1, 511.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			// This is the first row keyed on Reserved4. None of the earlier product blocks has a
			// Reserved4 key, so for those products that mode gets no entry and lookups fail. This
			// row also passes 330 as the first integer and 300 as both of the last two, which no
			// other row in the table does.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.Reserved4), HwConfigFlagValidity.Parse("1- 2- 3- p- gx d  o  q", 330, 0,   300, 300));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)40346), OperatingMode.Reserved3), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));


			// Block for another cast-integer product. Like the block above, it has fifteen rows
			// including Reserved4, but the rows are arranged differently.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.DataMode), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			// These rows pass strings that begin with an expertonly: prefix, with 300 and 699 as
			// the first two integers. How the prefix and those numbers are read is decided in
			// Parse. IsOperatingModeAllowed only sees the resulting ExpertModeOnly,
			// MinimumFirmwareRequired and MaximumFirmwareAllowed values.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("expertonly:r! a ", 300, 699,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("expertonly:r! a ", 300, 699,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("expertonly:r! a ", 300, 699,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("expertonly:r! a ", 300, 699,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("expertonly:r! a ", 300, 699,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			// Same g-bearing flag string as the DataMode_SC rows of the previous block.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			// Reserved4 is keyed for this product but passes notallowed, unlike the previous
			// block.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.Reserved4), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			// Reserved3 carries a flag list here, differing from the DataMode_SC rows only in the
			// p entry.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)52635), OperatingMode.Reserved3), HwConfigFlagValidity.Parse("1  2  3  p- g  d  o  q", 0, 0,   1, 511));


			// The last cast-integer block built through Parse. It passes notallowed for every mode
			// except the three DataMode_SC rows.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.DataMode), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.NoCardNoControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.NoCardOneControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.NoCardTwoControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.NoCardRadio_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.NoCardRadioThreeControl_BC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.NoCardNoControl_SC), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.Reserved), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.Reserved1), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.Reserved2), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));

			// Only these three rows carry a flag list for this product. Reserved4 and Reserved3
			// below are keyed but pass notallowed.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.DataMode_SC_1_3), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.DataMode_SC_2), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.DataMode_SC_3), HwConfigFlagValidity.Parse("1  2  3  p  g  d  o  q", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.Reserved4), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36249), OperatingMode.Reserved3), HwConfigFlagValidity.Parse("notallowed", 0, 0,   1, 511));


			// Built with an object initializer instead of Parse, so only the four named flags are
			// set, and every other property keeps the type's own default. The key uses
			// default(OperatingMode), the enum's zero value. A lookup for this product therefore
			// finds a row only when the caller passes that zero value as the mode.
			_configMatrix.Add(new ProductOpModeKey(ProductType.SerialInterfaceModem, default(OperatingMode)), new HwConfigFlagValidity { SimSrrHandshakeMode = FlagValues.CanBeModified, SimSrrTelegramMode = FlagValues.CanBeModified, SimSrrRadioFrequency = FlagValues.CanBeModified, SimSrrModifiedD3 = FlagValues.CanBeModified });
			// Also keyed on the zero operating mode, and it sets only three properties. These are
			// a different set from the row above.
			_configMatrix.Add(new ProductOpModeKey(ProductType.Reserved3, default(OperatingMode)), new HwConfigFlagValidity { GsmDnHandshakeMode = FlagValues.CanBeModified, GsmDnModemEnable = FlagValues.CanBeModified, GsmDnSrrConfigurable = FlagValues.CanBeModified });

			// These two cast-integer products have a row only for DataMode. ModeNotAllowed is set
			// to false explicitly, and GsmDnModemEnable is the only flag set. Since neither row
			// goes through Parse, their firmware and expert properties are whatever
			// HwConfigFlagValidity leaves by default.
			_configMatrix.Add(new ProductOpModeKey(((ProductType)37105), OperatingMode.DataMode), new HwConfigFlagValidity { ModeNotAllowed = false, GsmDnModemEnable = FlagValues.CanBeModified });
			_configMatrix.Add(new ProductOpModeKey(((ProductType)36978), OperatingMode.DataMode), new HwConfigFlagValidity { ModeNotAllowed = false, GsmDnModemEnable = FlagValues.CanBeModified });
		}

		/// <summary>
		/// The only way to reach the table. The first read runs the full constructor, and every
		/// later read returns that same object.
		/// </summary>
		public static HardwareConfigurationMatrix Instance
		{
			get
			{
				// The ?? operator returns the stored object when there is one. Otherwise it builds
				// a new table, stores it in _instance and returns it, all in one expression.
				return _instance ?? (_instance = new HardwareConfigurationMatrix());
			}
		}

		/// <summary>
		/// Answers whether a mode may be chosen by checking the entry for the pair in a fixed
		/// order. The first failing check returns false, and true comes back only after every check
		/// passes. The result depends on Program.ExpertMode at the moment of the call as well as on
		/// the table. The same arguments can therefore give different answers when the expert
		/// setting changes.
		/// </summary>
		public bool IsOperatingModeAllowed(ProductType product, OperatingMode operatingMode, int firmwareVersion)
		{
			// The key is rebuilt from the arguments and matched through ProductOpModeKey's
			// equality. A product value with no rows, including any uncast integer not listed
			// above, never matches.
			var newKey = new ProductOpModeKey(product, operatingMode);
			// A missing pair counts as not allowed. This gives the same answer as an explicit
			// not-allowed row, so callers cannot tell the two cases apart from this method.
			if (!_configMatrix.ContainsKey(newKey))
			{
				return false;
			}

			// An entry can exist and still forbid the mode. A row marked this way returns false
			// before the expert and firmware checks are reached.
			if (_configMatrix[newKey].ModeNotAllowed)
			{
				return false;
			}

			// Expert-only rows pass this check only while Program.ExpertMode is true. Rows without
			// that marker pass it whatever the expert setting is.
			if (_configMatrix[newKey].ExpertModeOnly && !Program.ExpertMode)
			{
				return false;
			}

			// The minimum is inclusive. For example, with MinimumFirmwareRequired 600, a
			// firmwareVersion of 599 returns false, while 600 moves on to the maximum check. A
			// minimum of 0 lets any non-negative version through.
			if (firmwareVersion < _configMatrix[newKey].MinimumFirmwareRequired)
			{
				return false;
			}
			// A maximum of 0 or below turns off the upper bound entirely. A positive maximum is
			// inclusive. With MaximumFirmwareAllowed 699, version 699 passes and 700 returns
			// false. With a maximum of 0, version 700 passes this check.
			if (_configMatrix[newKey].MaximumFirmwareAllowed > 0 && firmwareVersion > _configMatrix[newKey].MaximumFirmwareAllowed)
			{
				return false;
			}

			// Reached only when the pair has an entry, the entry is not marked not-allowed, the
			// expert gate is open, and firmwareVersion lies within the range.
			return true;
		}

		/// <summary>
		/// Unlike IsOperatingModeAllowed, this applies no expert or firmware check. It returns the
		/// row even when that row marks the mode as not allowed, so callers that need the gating
		/// must call IsOperatingModeAllowed as well.
		/// </summary>
		public HwConfigFlagValidity GetHardwareConfigFlagsValidity(ProductType product, OperatingMode operatingMode)
		{
			var newKey = new ProductOpModeKey(product, operatingMode);
			// The returned object is the one stored in the table, not a copy. Because its
			// properties can be set, as the object initializers above show, a caller that changes
			// it also changes what later lookups and IsOperatingModeAllowed see for every other
			// caller.
			if (_configMatrix.ContainsKey(newKey))
			{
				return _configMatrix[newKey];
			}
			else
			{
				// A pair with no row gives null rather than an exception. Callers must check for
				// null before reading any flag.
				return null;
			}
		}
	}
}
