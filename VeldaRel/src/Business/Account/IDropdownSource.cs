/*
 * Lets a dropdown fetch its item list and delete one given item.
 */
using System;
namespace VeldaRel.Business.Account
{
    public interface IDropdownSource
    {
        System.Collections.IList GetItems();
        void DeleteItem(Object o);
    }
}
