/*
 * Options A to H are powers of two, so any set fits in eight bits; for example, A|C gives 5.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Common.Converter
{
    public enum OptionType
    {
        OptionA = 1,
        OptionB = 2,
        OptionC = 4,
        OptionD = 8,
        OptionE = 16,
        OptionF = 32,
        OptionG = 64,
        OptionH = 128
    }


}
