/*
 * Categories of image that can be attached to a new claim.
 */
using System;

namespace DrateRix.Enums
{
    public enum NewClaimImageType
    {
        Damages,

        Environment,

        Report,

        Other,
    }
}
