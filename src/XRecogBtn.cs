/*
 * A button that carries a recognition parameter, a busy flag and an index; its text form is the
 * index alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WSBSystem;

namespace WSAScanWzd
{
    public class XRecogBtn : Button
    {
        public WSBSystem.XRecogParam Param { get; set; }
        public bool IsRecoging { get; set; }
        public override string ToString()
        {
            return Index.ToString();
        }
        public int Index { get; set; }
    }
}
