/*
 * Design-time collection editor for node controls. It limits the item types offered for new
 * entries to a fixed list of five node control classes, built once in the constructor and returned
 * on every request.
 */
using System;
using System.ComponentModel.Design;

namespace Aga.Controls.Tree.NodeControls
{
    internal class NodeControlCollectionEditor : CollectionEditor
    {
        Type[] _types;
        public NodeControlCollectionEditor(Type type)
            : base(type)
        {
            _types = new Type[] { typeof(NodeTextBox),
                                typeof(NodeComboBox),
                                typeof(NodeCheckBox),
                                typeof(NodeStateIcon),
                                typeof(NodeIcon) };
        }

        protected override Type[] CreateNewItemTypes()
        {
            return _types;
        }
    }
}
