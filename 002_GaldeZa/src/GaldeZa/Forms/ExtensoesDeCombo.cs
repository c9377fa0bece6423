namespace GaldeZa.Forms.Telas
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// An item of a combo: the object, the value it stands for and the text shown.
    /// </summary>
    public class ItemComboBoxComFuncao<T>
    {
        public ItemComboBoxComFuncao(T item, object valor, string texto)
        {
            Item = item;
            Valor = valor;
            Texto = texto;
        }

        public T Item { get; }
        public object Valor { get; }
        public string Texto { get; }

        public override string ToString() => Texto;
    }

    public static class ExtensoesDeCombo
    {
        /// <summary>
        /// Replaces the combo's items with one per object, its value and text given by the functions.
        /// </summary>
        public static void PreencherComboCom<T>(this ComboBox combo, IEnumerable<T> itens, Func<T, object> valor, Func<T, string> texto)
        {
            combo.Items.Clear();
            combo.Items.AddRange(itens.Select(i => (object)new ItemComboBoxComFuncao<T>(i, valor(i), texto(i))).ToArray());
        }
    }
}
