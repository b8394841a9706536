/*
 * Reads one extra's settings (CExtra) and looks up special boards by id (BCSpecialBoards), each
 * through the BCDBInterface given to its constructor. CExtra.Fill copies the first row of dsExtras
 * into its fields. GetBoard queries dsSpecialBoards afresh on each call and returns a
 * CSpecialBoard holding only the short description.
 */
using System;
using System.Data;

using EZCommon;

namespace GalvaRix
{
    /// <summary>
    /// The settings of one extra of an item.
    /// </summary>
    public class CExtra
    {
        protected BCDBInterface _DBInterface;
        public bool bHidePackageLines;
        public bool bOverLoadOnRoom;
        public eDebitType_t eDebitType;

        public CExtra(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        public void Fill(short iItemId, short iExtraId)
        {
            DataRow dr = BCDBInterface.FirstRow(_DBInterface.dsExtras(iItemId, iExtraId));
            // With no row, the fields keep their defaults: both flags are false and eDebitType
            // holds the enum's zero value.
            if (dr == null)
                return;
            bHidePackageLines = Convert.ToBoolean(dr["bHidePackageLines"]);
            bOverLoadOnRoom = Convert.ToBoolean(dr["bOverLoadOnRoom"]);
            // The integer is cast without a range check, so a number outside eDebitType_t still
            // lands in the field.
            eDebitType = (eDebitType_t)Convert.ToInt32(dr["iDebitType"]);
        }
    }

    /// <summary>
    /// The special boards of an item, whose ids are eBoardBase_t.MoreBoard and up.
    /// </summary>
    public class BCSpecialBoards
    {
        protected BCDBInterface _DBInterface;
        private readonly short _iItemId;

        public BCSpecialBoards(BCDBInterface DBInterface, short iItemId)
        {
            _DBInterface = DBInterface;
            _iItemId = iItemId;
        }

        /// <summary>Null when the item has no such board.</summary>
        public CSpecialBoard GetBoard(short iBoardId)
        {
            foreach (DataRow dr in _DBInterface.dsSpecialBoards(_iItemId).Tables[0].Rows)
            {
                // The first row with a matching id wins; later duplicates are never reached.
                if (Convert.ToInt16(dr["iBoardId"]) == iBoardId)
                {
                    CSpecialBoard oBoard = new CSpecialBoard();
                    oBoard.sBoardShortDesc = dr["sBoardShortDesc"].ToString();
                    return oBoard;
                }
            }
            return null;
        }
    }

    public class CSpecialBoard
    {
        public string sBoardShortDesc;
    }
}
