/*
 * License rights as bit flags combined with OR and tested with (value & flag) != 0. nwlic_all sets
 * all sixteen low bits, so it includes every single flag.
 */
namespace NetWeaver2.Engine
{
    public enum NW_LicenseFlags
    {
        nwlic_read = (int) 0x0001,
        nwlic_database = (int) 0x0002,
        nwlic_editdocs = (int) 0x0004,
        nwlic_edit = (int) 0x0008,
        nwlic_write = (int) 0x0010,
        nwlic_createboss = (int) 0x0020,
        nwlic_createproject = (int) 0x0040,
        nwlic_legacywrite = (int) 0x0080,
        nwlic_all = (int) 0xffff
    }
}
