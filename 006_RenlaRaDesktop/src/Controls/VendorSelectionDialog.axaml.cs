/*
 * Carries a chosen vendor's id, name and 1099 eligibility as event data; all three are set once in
 * the constructor and are read-only afterward.
 */
using System;

namespace RenlaRa.Desktop.Controls
{
    public class VendorSelectedEventArgs : EventArgs
    {
        public Guid VendorId { get; }
        public string VendorName { get; }
        public bool Is1099Eligible { get; }

        public VendorSelectedEventArgs(Guid vendorId, string vendorName, bool is1099Eligible)
        {
            VendorId = vendorId;
            VendorName = vendorName;
            Is1099Eligible = is1099Eligible;
        }
    }
}
