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
    // Names of the configuration program.
    BSMxxF3 = 0x100, Bc6, Bs11Lite, Bs11P, Bs11PBt, Bs11X, Bs7Sf, BsADX2, BsBCX2, FWI_BCW, FWI_BSF8, FWI_BSFG,
    FWI_BSM7, FWI_BSM8, FWI_BSM8_BLA, FWI_BSM9, FWI_BSM9_UNS, FWI_Bolt, GaldaVio_BASE4G, GaldaVio_BASE_GALNERA,
    GaldaVio_BASE_GALNERA_UNS, GalneraSi, Gsm, LoRec, SI10Series, SI11Series, SI12Series, SI6Series, SI9Series,
    SIM1, SIM2, SIM3, SIM4, SIM5, SIM6, SIM7, SIM8, SIM9, SIMC, SIMComm, SIMG, SIMula, SIMult, SIRAP, SIRAP_DN,
    SIRAP_MD, SIRAP_PRO, SIReceiver, SInterface, SiGsmDn, SiSrr, Siag, Sim, UBox, URec, srFinger, srFingerDetail,
    srFingerTime
  }
}
