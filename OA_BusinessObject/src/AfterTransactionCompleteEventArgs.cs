/*
 * Event data that carries a transaction ID and the kind of update applied to it. Both values are
 * fixed when the object is constructed and can only be read afterwards.
 */
namespace OA_BusinessObject
{
    using System;

    public class AfterTransactionCompleteEventArgs : EventArgs
    {
        private int _ID;
        private GalmeBex.ActionTypeENUM _UpdateAction;

        /// <summary>
        /// The action comes first and the ID second, the reverse of the order the fields are
        /// declared in.
        /// </summary>
        public AfterTransactionCompleteEventArgs(GalmeBex.ActionTypeENUM UpdateAction, int ID)
        {
            _ID = ID;
            _UpdateAction = UpdateAction;
        }

        public GalmeBex.ActionTypeENUM UpdateAction
        {
            get
            {
                return _UpdateAction;
            }
        }

        public int IDValue
        {
            get
            {
                return _ID;
            }
        }
    }
}
