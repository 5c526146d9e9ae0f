/*
 * Declares the handler signatures for the people editor's SetStatus and SetPickerList events.
 */
using System;

namespace Belvovan.SPObjects
{

    public delegate void SetStatusDelegate(Object sender, StatusArgs e);

    public delegate void SetPickerListDelegate(Object sender, PickerListArgs e);
}
