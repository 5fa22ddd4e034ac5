/*
 * Shows an Android date picker preset to a given date, or to today when none is given, and reports
 * the picked date back. On confirm, the picked value is stored in the public Date field, and then
 * the handler passed to the constructor runs with the fragment as sender.
 */
using System;

using Android.OS;
using Android.App;
using Android.Content;
using FidelityCardMobile;
using Android.Widget;
using Java.Lang.Reflect;

namespace DatePickerDialog
{   
    public class DatePickerDialogFragment : MyDialogFragment 
    {
        readonly Context _context;
        public DateTime Date;

        public DatePickerDialogFragment (Context context, DateTime? date, EventHandler<DialogClickEventArgs> onDateSet)
        {
            _context = context;
            _onDateSet = onDateSet;

            if (date == null)
                 Date = System.DateTime.Now.Date;
            else
                Date = date.Value;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedState)
        {
            // Android counts months from zero, so a Date in March (3) opens the picker at month
            // index 2.
            var dialog = new Android.App.DatePickerDialog(_context, (EventHandler<Android.App.DatePickerDialog.DateSetEventArgs>)null, Date.Year , Date.Month - 1, Date.Day);
            
            dialog.SetButton("Conferma", (sender, e) =>
            {
                // The dialog has no date-set listener, so the picked value is read from its
                // mDatePicker field through Java reflection.
                Field f = dialog.Class.GetDeclaredField("mDatePicker");
                f.Accessible = true;
                DatePicker fv = (DatePicker)f.Get(dialog);

                this.Date = fv.DateTime.Date;
                _onDateSet(this, e);
                Dismiss();
            });
            dialog.SetButton2("Annulla", (sender, e) =>
           {
               Dismiss();           
           });

            
            return dialog;
        }

        private EventHandler<DialogClickEventArgs> _onDateSet;

    }
}
