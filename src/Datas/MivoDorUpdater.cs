/*
 * Revit dynamic model updater that watches structural framing and structural columns for
 * additions, deletions and any other change, and marks the matching StructuralElementInfo as
 * needing fresh initialisation. The constructor registers the updater and adds one trigger per
 * category. Revit then calls Execute with the affected ids. Disconnect unregisters it under the
 * same fixed id. Setting mBlockListening makes Execute skip its work while the flag is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Autodesk.Revit.DB;

namespace MivoDor.Datas
{
    public class MivoDorUpdater : IUpdater
    {
        /// <summary>
        /// While true, Execute returns at once and no cached info is invalidated, so changes made
        /// during that time leave StructuralElementInfo state as it was.
        /// </summary>
        public bool mBlockListening = false;

        public MivoDorUpdater(Document doc)
        {
            mBlockListening = false;
            
            // setup watched change types
            ChangeType ct = ChangeType.ConcatenateChangeTypes(
                Element.GetChangeTypeElementAddition(),
                ChangeType.ConcatenateChangeTypes(
                    Element.GetChangeTypeElementDeletion(),
                    Element.GetChangeTypeAny()));

            // add elements to registry from updated BuiltInCategory only
            UpdaterRegistry.RegisterUpdater(this, true);
            // Both triggers share the same change type, so framing and columns react to the same
            // events.
            ElementCategoryFilter framingFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming);
            // GetUpdaterId builds an equal id on every call, so this trigger attaches to the
            // updater registered just above.
            UpdaterRegistry.AddTrigger(this.GetUpdaterId(), doc, framingFilter, ct);

            ElementCategoryFilter columnFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns);
            UpdaterRegistry.AddTrigger(this.GetUpdaterId(), doc, columnFilter, ct);
        }

        public void Disconnect()
        {
            UpdaterRegistry.UnregisterUpdater(this.GetUpdaterId());
        }

        public void Execute(UpdaterData data)
        {
            // prevent auto-reset
            if (mBlockListening)
            {
                return;
            }
            // refresh database info
            List<ElementId> elements = new List<ElementId>();
            // Added, deleted and modified ids go through one list. Whatever GetElement returns for
            // each is passed on, and a null StructuralElementInfo is skipped.
            elements.AddRange(data.GetAddedElementIds());
            elements.AddRange(data.GetDeletedElementIds());
            elements.AddRange(data.GetModifiedElementIds());
            foreach(ElementId id in elements)
            {
                StructuralElementInfo struc = StructuralElementInfo.CreateFromElement(data.GetDocument().GetElement(id));
                if (struc != null)
                {
                    struc.InvalidateInitialised();
                }
            }
        }

        public string GetAdditionalInformation()
        {
            return "MivoDor Updater for synchronisations";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.RoomsSpacesZones;
        }

        /// <summary>
        /// Both GUIDs are constant, so every call returns an equal UpdaterId. Registration, the
        /// triggers and Disconnect all rely on matching it.
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            // Create an UpdaterId representing this updater.
            AddInId addInId = new AddInId(
              new Guid("339AEB97-6520-4A91-B7FD-12C72847DADA"));
            Guid uniqueGuid = new Guid("01C11700-DFAC-4C59-92D2-8874CEDDDC70");
            UpdaterId updaterId = new UpdaterId(addInId, uniqueGuid);

            return updaterId;
        }

        public string GetUpdaterName()
        {
            return "MivoDor Updater";
        }

    }
}
