/*
 * Payment kinds 0 to 2; NoPay is the default value.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum PaymentType
    {
        NoPay,
        School,
        Student
    }
}
