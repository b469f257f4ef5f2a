/*
 * Saves or loads one XML-serialized object through XNA storage, using a state machine advanced by
 * Update. ChooseSaveDevice shows the device selector. StartSave and StartRead only record a
 * request and set ReadyToOpenStorageContainer. Later Update calls open the container
 * asynchronously, serialize to or deserialize from savegame.sav, then dispose the container and
 * return to NotSaving. A read reports its result through a callback, with null on any failure. A
 * new request is accepted only when idle and with a connected device.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.IO;

namespace Engine
{
    public class Save
    {
        StorageDevice storageDevice;

        /// <summary>
        /// Current step of the state machine. Every Start method and Update branch reads and
        /// advances it.
        /// </summary>
        SavingState savingState = SavingState.NotSaving;
        IAsyncResult asyncResult;
        StorageContainer storageContainer;
        string filename = "savegame.sav";
        object saveData;
        Type saveDataType;

        public delegate void FinishedCallback();
        FinishedCallback finishedCallBack;

        public delegate void FinishedReadCallback(object obj);
        FinishedReadCallback finishedReadCallback;

        bool _reading;
        
        enum SavingState
        {
            NotSaving,
            ReadyToSelectStorageDevice,
            SelectingStorageDevice,
            ReadyToOpenStorageContainer,
            OpeningStorageContainer,
            ReadyToSave,
			ReadyToRead
        }

        public void StartSave(object save_data, Type save_type)
        {
            // Requests made while busy or without a connected device are dropped, not queued.
            if (savingState == SavingState.NotSaving && this.HasStorageDevice == true)
            {
                _reading = false;
                saveData = save_data;
                saveDataType = save_type;
                savingState = SavingState.ReadyToOpenStorageContainer;
            }
        }

        public void StartRead(FinishedReadCallback cb, Type save_type)
        {
            if (savingState == SavingState.NotSaving && this.HasStorageDevice == true)
            {
                _reading = true;
                saveDataType = save_type;
                finishedReadCallback = cb;
                savingState = SavingState.ReadyToOpenStorageContainer;
            }
        }

        public void ChooseSaveDevice(int phys_index, FinishedCallback callback)
        {
            // The device is cleared first, so HasStorageDevice stays false until the selector
            // finishes, even when the guide is already visible and nothing starts.
            storageDevice = null;
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                finishedCallBack = callback;
                // Asynchronous; Update polls asyncResult in SelectingStorageDevice.
                asyncResult = StorageDevice.BeginShowSelector(null, null);
                savingState = SavingState.SelectingStorageDevice;
            }
        }

        public bool HasStorageDevice
        {
            get { return (storageDevice != null && storageDevice.IsConnected); }
        }

        public void Update()
        {
            switch (savingState)
            {
                case SavingState.SelectingStorageDevice:
                    if (asyncResult.IsCompleted)
                    {
                        storageDevice = StorageDevice.EndShowSelector(asyncResult);
                        // Runs before the state returns to NotSaving. The callback can use
                        // HasStorageDevice to see whether a device was chosen.
                        finishedCallBack();
                        savingState = SavingState.NotSaving;
                    }
                    break;

                case SavingState.ReadyToOpenStorageContainer:
                    if (storageDevice == null || storageDevice.IsConnected == false)
                    {
                        savingState = SavingState.ReadyToSelectStorageDevice;
                    }
                    else
                    {
                        // The async open is polled in OpeningStorageContainer, and the container
                        // is kept until the ReadyToSave step disposes it.
                        asyncResult = storageDevice.BeginOpenContainer("Game1StorageContainer", null, null);
                        savingState = SavingState.OpeningStorageContainer;
                    }
                    break;

                case SavingState.OpeningStorageContainer:
                    if (asyncResult.IsCompleted)
                    {
                        storageContainer = storageDevice.EndOpenContainer(asyncResult);
                        savingState = SavingState.ReadyToSave;
                    }
                    break;

                // One state serves both directions; _reading, set by StartSave or StartRead, picks
                // which.
                case SavingState.ReadyToSave:
                    try
                    {
                        if (_reading)
                        {
                            try
                            {
                                FillSaveData();
                                finishedReadCallback(saveData);
                            }
                            catch
                            {
                                finishedReadCallback(null);
                            }
                        }
                        else
                        {
                            DoSave();
                        }
                    }
                    catch (IOException)
                    {
                    }
                    finally
                    {
                        savingState = SavingState.NotSaving;
                        storageContainer.Dispose();
                        storageContainer = null;
                    }
                    break;
            }
        }

        private void DeleteExisting()
        {
            if (storageContainer.FileExists(filename))
            {
                storageContainer.DeleteFile(filename);
            }
        }

        private void DoSave()
        {
            // The XML is made in memory before the old file is removed, so a save that fails to
            // serialize leaves the previous file in place; then it is written to an empty file.
            MemoryStream xml = new MemoryStream();
            // saveDataType must match the object given to StartSave, or Serialize throws.
            XmlSerializer saveSerializer = new XmlSerializer(saveDataType);

            saveSerializer.Serialize(xml, saveData);
            DeleteExisting();
            using (Stream stream = storageContainer.CreateFile(filename))
            {
                xml.WriteTo(stream);
            }
        }

        /// <summary>
        /// Needs storageContainer open, which holds only during the ReadyToSave step. FileMode.Open
        /// throws when the file is missing.
        /// </summary>
        public void FillSaveData()
        {
            using (Stream stream = storageContainer.OpenFile(filename, FileMode.Open))
            {
                XmlSerializer saveSerializer = new XmlSerializer(saveDataType);
                saveData = saveSerializer.Deserialize(stream);
            }
        }


    }
}
