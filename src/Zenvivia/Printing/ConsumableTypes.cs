/*
 * Two enums carry explicit numbers equal to the device's integer codes, so a raw code casts
 * straight to its name. For example, 3 casts to toner and 7 to cyan.
 */
namespace Zenvivia.Printing
{
    /// <summary>
    /// The supply types of the Printer MIB (prtMarkerSuppliesType, RFC 3805).
    /// </summary>
    public enum ConsumableTypes
    {
        /// <summary>
        /// Numbering starts at 1. A cast from 0 or from a number above 34 gives an unnamed value,
        /// because C# enum casts do not check range.
        /// </summary>
        other = 1,
        unknown = 2,
        toner = 3,
        wasteToner = 4,
        ink = 5,
        inkCartridge = 6,
        inkRibbon = 7,
        wasteInk = 8,
        opc = 9,
        developer = 10,
        fuserOil = 11,
        solidWax = 12,
        ribbonWax = 13,
        wasteWax = 14,
        fuser = 15,
        coronaWire = 16,
        fuserOilWick = 17,
        cleanerUnit = 18,
        fuserCleaningPad = 19,
        transferUnit = 20,
        tonerCartridge = 21,
        fuserOiler = 22,
        water = 23,
        wasteWater = 24,
        glueWaterAdditive = 25,
        wastePaper = 26,
        bindingSupply = 27,
        bandingSupply = 28,
        stitchingWire = 29,
        shrinkWrap = 30,
        paperWrap = 31,
        staples = 32,
        inserts = 33,
        covers = 34
    }

    /// <summary>
    /// The colorant names of the Printer MIB (prtMarkerColorantValue).
    /// </summary>
    public enum ISO10180ColorantValues
    {
        /// <summary>
        /// Only 1 to 10 have names here; any other code casts to an unnamed value.
        /// </summary>
        other = 1,
        unknown = 2,
        white = 3,
        red = 4,
        green = 5,
        blue = 6,
        cyan = 7,
        magenta = 8,
        yellow = 9,
        black = 10
    }
}
