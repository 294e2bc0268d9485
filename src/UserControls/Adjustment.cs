/*
 * Four alignments numbered 0 to 3; reordering members changes their integers.
 */
using System;

namespace utilUIDotNet.UserControls
{

    public enum Adjustment
    {

        Left,
        Right,
        Centered,
        Decimal

    }

}
