using System.Collections.Generic;
using System.Linq;

namespace CaldaRel.Undo
{
  /// <summary>
  /// Static undo history shared by the whole process. _nCurrentUndoIndex counts applied records;
  /// entries at or above it can be redone.
  /// </summary>
  public class clsUndoHistory
  {
    // Define the reset type enumeration
    public enum kResetType
    {
      kClearAndStop = 0,
      kClearAndStart = 1,
    }

    #region public.properties.and.methods
    //Lisää dg.UpdateUndoButtons:n eventille uuden delegaatin, joka lisätään eventin invokoituvien delegaattien listaan
    public static void SetUiUpdatedEvent(dgUpdateUndoButtons eveUpdateUndoButtons)
    {
      _eveUpdateUndoButtonsCount = _eveUpdateUndoButtonsCount + 1;
      _eveUpdateUndoButtons += eveUpdateUndoButtons; //Add the caller to invocation list
    }

    public static void RecordNew(VdcBaseObject ownerObject, string propertyName, object valueToSave)
    {
      // Disable and Enable nest as a counter, so recording resumes only after every Disable has
      // been matched by an Enable.
      if (_isDisabled>0)
        return;

      //Jos nauhurointi ei ole käytössä, ei tehdä mitään
      if (_isRecording == false)
        return;

      // A new edit drops the redo entries above the current index.
      _lstUndoRecords.RemoveRange(_nCurrentUndoIndex, _lstUndoRecords.Count() - _nCurrentUndoIndex);
      _lstUndoRecords.Insert(_nCurrentUndoIndex, new clsUndoRecord(ownerObject, propertyName, valueToSave));
      _nCurrentUndoIndex++;
      
      //Paivitetään undo- ja redo-nappien tila
      if(_eveUpdateUndoButtons != null)
      {
        _eveUpdateUndoButtons();
      }
    }

    public static void RecordUndo(VdcBaseObject ownerObject, string propertyName, object valueToSave)
    {
      if (_isDisabled>0)
        return;

      //Jos nauhurointi ei ole käytössä, ei tehdä mitään
      if (_isRecording == false)
        return;

      // Recording is switched off while the saved value is set, so a change triggered by
      // SetSavedValue cannot record itself.
      var tarvitaankohistoryatalla = _isRecording;
      _isRecording = false;
      // Uses the record at the current index, which RecordNew has already passed, so this touches
      // the record after the newest one and needs one to exist there.
      _lstUndoRecords[_nCurrentUndoIndex].SetSavedValue(valueToSave);
      _isRecording = tarvitaankohistoryatalla;
    }

    public static string InfoText()
    {
      return _nCurrentUndoIndex.ToString() + "/" + _lstUndoRecords.Count().ToString();
    }

    //Palauttaa nykyisen undolistauksen indeksin
    public static int Current()
    {
      return _nCurrentUndoIndex;
    }

    //Palauttaa undolistan kokonaismkoon
    public static int Count()
    {
      return _lstUndoRecords.Count();
    }

    //Asettaa undo-index:in nykyistä historialistan kokoa suuremmaksi, jolloin ollaan jo ensimmäisten eventien jälkeen aina
    //undotilassa. KV016-projektin ensimmäisen dokin avaamisen jälkeen, jolla render-ikkuna luodaan, aste undo-indeksi
    //pitää asettaa suuremmaksi.
    public static void MoveToIndex(int index)
    {
      // The index argument is ignored; the index always moves to the end of the list.
      _nCurrentUndoIndex = _lstUndoRecords.Count();
    }

    //Irrottaa Undo nauhoituksen, Plugin tallentamisen ajaksi. Palauttaa pluginin nykyisen tilan
    public static int Disable()
    {
      return _isDisabled = _isDisabled+1;
    }

    //Kytkee Undo nauhoituksen takaisin, Plugin tallentamisen jälkeen.
    public static int Enable()
    {
      return _isDisabled = _isDisabled-1;
    }


    /// <summary>
    /// Buttons are refreshed before the recording state changes, so handlers see the cleared list
    /// with the old state.
    /// </summary>
    public static void Reset(kResetType resetType)
    {
      _lstUndoRecords.Clear();
      _nCurrentUndoIndex = 0;

      //Paivitetään undo- ja redo-nappien tila
      if(_eveUpdateUndoButtons != null)
      {
        _eveUpdateUndoButtons();
      }

      switch (resetType)
      {
        case kResetType.kClearAndStart:
          _isRecording = true;
          break;
        case kResetType.kClearAndStop:
          _isRecording = false;
          break;
        default: 
          break;
      }
      
    }

    public static bool Undo()
    {
      //Palautetaan false jos undoaminen ei ole käytössä
      if(_isRecording == false)
       return false;

      //Palautetaan false, jos nykyisellä indeksillä ei ole enää undo-toimenpiteitä
      if (_nCurrentUndoIndex <= 0 )
        return false;

      _nCurrentUndoIndex--;

      // Clamps an index left past the end by MoveToIndex, so the last record is undone.
      if (_nCurrentUndoIndex >= _lstUndoRecords.Count())
        _nCurrentUndoIndex = _lstUndoRecords.Count() - 1;
      
      //Paivitetään undo- ja redo-nappien tila
      if(_eveUpdateUndoButtons != null)
      {
        _eveUpdateUndoButtons();
      }
      //Kaynnistetään undo rekordin undo funktio.
      return _lstUndoRecords[_nCurrentUndoIndex].Undo();
    }

    public static bool Redo()
    {
      //Palautetaan false nauhoitus ei ole käytössä
      if(_isRecording == false)
       return false;

      var bRecordDone = false;

      //Palautetaan false, jos nykyisellä indeksillä ei ole enää redo-toimenpiteitä
      if (_nCurrentUndoIndex > _lstUndoRecords.Count())
        return false;


      if (_nCurrentUndoIndex < 0)
        _nCurrentUndoIndex = 0;

      //Paivitetään undo- ja redo-nappien tila
      if(_eveUpdateUndoButtons != null)
      {
        _eveUpdateUndoButtons();
      }
      
      //Kaynnistetään undo rekordin redo funktio.
      if (_nCurrentUndoIndex < _lstUndoRecords.Count())
        bRecordDone = _lstUndoRecords[_nCurrentUndoIndex].Redo();

      // The index only advances while inside the list, so repeated Redo at the end stays at Count.
      if (_nCurrentUndoIndex < _lstUndoRecords.Count())
        _nCurrentUndoIndex++;

      //Paivitetään undo- ja redo-nappien tila
      if(_eveUpdateUndoButtons != null)
      {
        _eveUpdateUndoButtons();
      }
      return bRecordDone;
    }

    //Ohjelmoija-dialogi, josta voidaan tarkastella undo-historiaa sekä undoida/redoida data halutulle tasolle
    public static void ShowListFrom()
    {
      frmUndoHistoryTree form = new frmUndoHistoryTree();
      form.ShowDialog();
    }

    #endregion

    #region private.properties.and.methods
    private static dgUpdateUndoButtons _eveUpdateUndoButtons = null;
    static int _eveUpdateUndoButtonsCount = 0;

    public static List<clsUndoRecord> _lstUndoRecords = new List<clsUndoRecord>();

    static int _nCurrentUndoIndex = 0;

    //Onko tiedostonmuokkaus nauhoituksen tila
    static bool _isRecording = false;
    static int _isDisabled = 0;
    #endregion
  }
}
