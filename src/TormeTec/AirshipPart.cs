/*
 * Keeps an airship part's placement in step across UNet clients. Four SyncVar fields hold the
 * owning airship's network id, the name of the child transform to sit under, a model rotation and
 * a no-deconstruction flag. The Network* setters write through SetSyncVar with dirty bits 1, 2, 4
 * and 8. OnSerialize uses those bits to send all fields or only the changed ones, and
 * OnDeserialize reads them back in the same order. On client start, the received values reparent
 * the part under the airship's container and rotate its "Model" child.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace TormeTec
{
    public partial class AirshipPart : NetworkBehaviour
    {
        public override void OnStartClient()
        {
            // An empty id means the part has no airship, so it keeps its current parent.
            if (!this.airshipNetId.IsEmpty())
            {
                // Maps the synced id to this client's local instance of the airship.
                GameObject airship = ClientScene.FindLocalObject(this.airshipNetId);
                Transform container = airship.transform.Find(this.containerName);
                // SetParent without a second argument keeps the part's world position and rotation
                // while changing its parent.
                base.transform.SetParent(container);
            }
            // A zero vector means no extra turn, so the Model lookup is skipped.
            if (this.modelRotation != Vector3.zero)
            {
                Transform model = base.transform.Find("Model");
                // The vector is Euler angles in degrees about the Model's own axes, applied on top
                // of its current rotation.
                model.Rotate(this.modelRotation, Space.Self);
            }
        }

        private void UNetVersion()
        {
        }

        public NetworkInstanceId NetworkairshipNetId
        {
            get
            {
                return this.airshipNetId;
            }
            set
            {
                // Stores the value and flags bit 1, so the next delta from OnSerialize carries
                // this field.
                base.SetSyncVar<NetworkInstanceId>(value, ref this.airshipNetId, 1U);
            }
        }

        public string NetworkcontainerName
        {
            get
            {
                return this.containerName;
            }
            set
            {
                base.SetSyncVar<string>(value, ref this.containerName, 2U);
            }
        }

        public Vector3 NetworkmodelRotation
        {
            get
            {
                return this.modelRotation;
            }
            set
            {
                base.SetSyncVar<Vector3>(value, ref this.modelRotation, 4U);
            }
        }

        public bool NetworknoDeconstruction
        {
            get
            {
                return this.noDeconstruction;
            }
            set
            {
                base.SetSyncVar<bool>(value, ref this.noDeconstruction, 8U);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // A full send writes every field with no mask, and OnDeserialize reads it the same way
            // when initialState is true.
            if (forceAll)
            {
                writer.Write(this.airshipNetId);
                writer.Write(this.containerName);
                writer.Write(this.modelRotation);
                writer.Write(this.noDeconstruction);
                return true;
            }
            else
            {
                // The mask is written once, before the first changed field. For example, if only
                // containerName and noDeconstruction changed, the bits are 2|8 = 10: mask 10, then
                // the string, then the bool.
                bool maskWritten = false;
                if ((base.syncVarDirtyBits & 1U) != 0U)
                {
                    if (!maskWritten)
                    {
                        writer.WritePackedUInt32(base.syncVarDirtyBits);
                        maskWritten = true;
                    }
                    writer.Write(this.airshipNetId);
                }
                if ((base.syncVarDirtyBits & 2U) != 0U)
                {
                    if (!maskWritten)
                    {
                        writer.WritePackedUInt32(base.syncVarDirtyBits);
                        maskWritten = true;
                    }
                    writer.Write(this.containerName);
                }
                if ((base.syncVarDirtyBits & 4U) != 0U)
                {
                    if (!maskWritten)
                    {
                        writer.WritePackedUInt32(base.syncVarDirtyBits);
                        maskWritten = true;
                    }
                    writer.Write(this.modelRotation);
                }
                if ((base.syncVarDirtyBits & 8U) != 0U)
                {
                    if (!maskWritten)
                    {
                        writer.WritePackedUInt32(base.syncVarDirtyBits);
                        maskWritten = true;
                    }
                    writer.Write(this.noDeconstruction);
                }
                // With nothing dirty, a zero mask is still written, because the reader always
                // reads a mask before any delta.
                if (!maskWritten)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                }
                return maskWritten;
            }
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // The read order must match the write order in OnSerialize, or later fields are
            // misread.
            if (initialState)
            {
                this.airshipNetId = reader.ReadNetworkId();
                this.containerName = reader.ReadString();
                this.modelRotation = reader.ReadVector3();
                this.noDeconstruction = reader.ReadBoolean();
            }
            else
            {
                // Fields are read in ascending bit order, matching the writer.
                int dirtyBits = (int)reader.ReadPackedUInt32();
                if ((dirtyBits & 1) != 0)
                {
                    this.airshipNetId = reader.ReadNetworkId();
                }
                if ((dirtyBits & 2) != 0)
                {
                    this.containerName = reader.ReadString();
                }
                if ((dirtyBits & 4) != 0)
                {
                    this.modelRotation = reader.ReadVector3();
                }
                if ((dirtyBits & 8) != 0)
                {
                    this.noDeconstruction = reader.ReadBoolean();
                }
            }
        }
        [SyncVar]
        public NetworkInstanceId airshipNetId;

        [SyncVar]
        public string containerName;

        [SyncVar]
        public Vector3 modelRotation;

        [SyncVar]
        public bool noDeconstruction = false;

        /// <summary>
        /// Not a SyncVar, so OnSerialize never sends it.
        /// </summary>
        public Recipe recipe;

        [HideInInspector]
        public AirshipStructure.BuildLog buildLogItem;
    }
}
