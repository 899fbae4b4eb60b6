/*
 * Records one saved property value for an owner object, together with the property name and
 * creation time. Undo, Redo and ReApply forward the owner, the property name and the saved value
 * to the owner's matching method, so the owner decides how the value is written back. The
 * remaining accessors turn the record into display text for the history forms: owner name,
 * property name and value.
 */
using System;

using CaldaRel.Topics;

namespace CaldaRel.Undo
{
    public class clsUndoRecord
    {
        //------------------------------------------------------------------------------------------------------------------------
        private VdcBaseObject _ownerObject;
        private String _propertyName;
        private Object _savedValue;
        private DateTime _createdUtc;

        //------------------------------------------------------------------------------------------------------------------------
        public clsUndoRecord(VdcBaseObject ownerObject, String propertyName, Object valueToSave)
        {
            this._ownerObject = ownerObject;
            this._propertyName = propertyName;
            this._savedValue = valueToSave;
            this._createdUtc = DateTime.UtcNow;
        }

        //------------------------------------------------------------------------------------------------------------------------
        public bool ReApply()
        {
            // Hands the owner itself to its own ReApply along with the stored name and value; a
            // null owner throws NullReferenceException here, as in Redo and Undo below.
            return this._ownerObject.ReApply(this._ownerObject, this._propertyName, this._savedValue);
        }

        //------------------------------------------------------------------------------------------------------------------------
        public bool Redo()
        {
            return this._ownerObject.Redo(this._ownerObject, this._propertyName, this._savedValue);
        }
        //------------------------------------------------------------------------------------------------------------------------
        public bool Undo()
        {
            return this._ownerObject.Undo(this._ownerObject, this._propertyName, this._savedValue);
        }

        //------------------------------------------------------------------------------------------------------------------------
        public void SetSavedValue(Object value)
        {
            // Replaces the snapshot in place, so later Undo, Redo or ReApply calls and the
            // displayed value use the new value.
            this._savedValue = value;
        }

        //------------------------------------------------------------------------------------------------------------------------
        public String GetPropertyName()
        {
            // For an attribute record, the attribute's Name is shown instead of the stored
            // property name, so each attribute appears as its own property in the history views.
            if (this._ownerObject is TopicAttribute)
            {
                return ((TopicAttribute)this._ownerObject).Name;
            }

            return this._propertyName;
        }

        //------------------------------------------------------------------------------------------------------------------------
        public String GetPropertyValue()
        {
            // A null snapshot displays as an empty cell rather than throwing.
            if (this._savedValue == null)
                return "";
            return this._savedValue.ToString();
        }

        //------------------------------------------------------------------------------------------------------------------------
        public VdcBaseObject GetOwnerObject()
        {
            return this._ownerObject;
        }

        //------------------------------------------------------------------------------------------------------------------------
        public String GetOwnerObjectName()
        {
            // A topic shows its Heading, and an attribute shows its owning topic's Heading. An
            // attribute without an owner, or any other object type, falls back to ToString().
            if (this._ownerObject == null)
                return "";
            if (this._ownerObject is Topic)
                return ((Topic)this._ownerObject).Heading;
            if (this._ownerObject is TopicAttribute)
            {
                TopicAttribute oAttribute = (TopicAttribute)this._ownerObject;
                if (oAttribute != null)
                {
                    Topic oOwnerTopic = oAttribute._owner;
                    if (oOwnerTopic != null)
                        return oOwnerTopic.Heading;
                }
            }
            return this._ownerObject.ToString();
        }
    }
}
