/*
 * Base view with the same two helpers as the page: SetField assigns and notifies only when the
 * default comparer sees a change, while SetFieldIgnoreEquals always assigns and notifies. Both use
 * the caller's member name as the property name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GalveTor
{
    public class BaseContentView : ContentView

    {

        protected bool SetField<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
        {
            if ( EqualityComparer<T>.Default.Equals( field, value ) ) return false;
            field = value;
            OnPropertyChanged( propertyName );
            return true;
        }

        protected bool SetFieldIgnoreEquals<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
        {
            field = value;
            OnPropertyChanged( propertyName );
            return true;
        }
    }
}
