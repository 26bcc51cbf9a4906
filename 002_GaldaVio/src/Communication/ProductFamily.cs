using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines the product families.
  /// </summary>
  public enum ProductFamily
  {
    /// <summary>
    /// Product family not set.
    /// </summary>
    NotSet = 0,
    /// <summary>
    /// SIM-SRR product family.
    /// </summary>
    SimSrr = 33,
    /// <summary>
    /// BSX8 SI Master type A product family.
    /// </summary>
    Bs8SiMaster = 136,
    /// <summary>
    /// BS10 UFO reader SI golf product family.
    /// </summary>
    [Obsolete]
    Bs10UfoReaderSiGolf = 138,
    /// <summary>
    /// BS10 UFO reader GaldaVio product family.
    /// </summary>
    [Obsolete]
    Bs10UfoReaderGaldaVio = 139,
    /// <summary>
    /// BSx4 product family.
    /// </summary>
    [Obsolete]
    Bsx4 = 148,
    /// <summary>
    /// BSx6 product family.
    /// </summary>
    [Obsolete]
    Bsx6 = 150,
    /// <summary>
    /// BSx7 product family.
    /// </summary>
    Bsx7 = 151,
    /// <summary>
    /// BSx8 product family.
    /// </summary>
    Bsx8 = 152,
    /// <summary>
    /// BSx9 product family.
    /// </summary>
    Bsf9 = 158,

    /// <summary>
    /// BSM9 product family.
    /// </summary>
    Bsm9 = 159,
    /// <summary>
    /// BSx8 o-starter product family.
    /// </summary>
    Bsx8Ostarter = 144,
    /// <summary>
    /// BS11 loop antenna product family.
    /// </summary>
    Bs11LoopAntenna = 153,
    /// <summary>
    /// BS11 large product family.
    /// </summary>
    Bs11Large = 154,
    /// <summary>
    /// BS11 small product family.
    /// </summary>
    Bs11Small = 155,
    /// <summary>
    /// BS12 GSM UART base product family.
    /// </summary>
    [Obsolete] // The product is not longer available.
    Bs12GsmUart = 156,
    Bs12Gsm = 157,
    Galnera = 114,
    // The configuration program's names for the families above (its device panels and factory
    // reset switch on them, and the view-punch switch's GSM data node and SRR dongle): the same
    // product byte. The Galnera data node (product 0x90F1) has family 0xF1.
    BsADX2 = Bs8SiMaster, BsBCX2 = Bsx8Ostarter, Bc6 = Bsx7, Bs7Sf = Bsx8, Bs11X = Bs11LoopAntenna,
    Bs11P = Bs11Large, Bs11PBt = Bs11Small, Bs11Lite = Bsf9, Siag = Bsm9, Gsm = Bs12Gsm, Sim = SimSrr,
    SiGsmDn = Gsm, SiSrr = Sim, GalneraSi = 0xF1,
    FWI_Bolt = Bs8SiMaster, FWI_BCW = Bsx8Ostarter, FWI_BSF8 = Bsx7, FWI_BSM7 = Bsx8, FWI_BSM8 = Bs11LoopAntenna,
    FWI_BSM8_BLA = Bs11Large, FWI_BSM9 = Bs11Small, FWI_BSM9_UNS = Bsf9, FWI_BSFG = Bsm9,
    GaldaVio_BASE4G = Bs12Gsm, GaldaVio_BASE_GALNERA = Galnera, GaldaVio_BASE_GALNERA_UNS = GalneraSi,
    // Names of the configuration program without a product byte of their own.
    BSMxxF3 = 0x100, Card9Plus, Card10Plus, Card11Plus, LoRec, SI10Series, SI11Series, SI12Series, SI6Series, SI9Series,
    SIM1, SIM2, SIM3, SIM4, SIM5, SIM6, SIM7, SIM8, SIM9, SIMC, SIMComm, SIMG, SIMula, SIMult, SIRAP, SIRAP_DN,
    SIRAP_MD, SIRAP_PRO, SIReceiver, SInterface, UBox, URec, srFinger, srFingerDetail, srFingerTime
  }
}
