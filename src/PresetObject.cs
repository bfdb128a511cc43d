/*
 * Pairs a preset number with its name. Both are plain settable properties with no checks.
 */
using System;

namespace RenvoLin
{
    public class PresetObject
    {

        private Int32 _num;
        private String _name;


        public Int32 Num
        {
            get { return _num; }
            set { _num = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

    }
}
