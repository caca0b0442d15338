/*
 * Builds a report section of summary items, each tied to a topic node, and renders them into an
 * HTML table. The constructors set default texts, then either make n items for one goal, with
 * preset value bands when n is 3 or 5, or make one item per child of a goal group. BuildContent
 * filters the items by their criteria and orders them by the sort-order property: list order,
 * evaluated value or data dissatisfaction. It then writes each item's content, or its
 * anti-content, through the module's page-tag processor. Saving and loading handle the same fixed
 * run of properties and items, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DorroDex.JalveLia.Stream;
using JalveLia.DotNetHelpers;

namespace NetWeaver2.Engine
{
    class TNwRuntimeSummarySection : TNwRuntimeSection
    {
        /// <summary>
        /// Nine properties created with no name and no value type. SaveToStream and LoadFromStream
        /// handle each one in turn, so they keep fixed places in the stream layout.
        /// </summary>
        TNwRuntimeProperty propSumSecExtra0, propSumSecExtra1, propSumSecExtra2, propSumSecExtra3,
            propSumSecExtra4, propSumSecExtra5, propSumSecExtra6, propSumSecExtra7, propSumSecExtra8;
        public TNwRuntimeSummarySection(TNwRuntimeModule AOwner) : base(AOwner)
        {
            propSortOrder = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnSortOrder, TNwRuntimeValueType.rvtSortOrder);
            propSumSecExtra0 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra1 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra2 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra3 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra4 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra5 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra6 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra7 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            propSumSecExtra8 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
            // The nine extra properties are not added to fProperties; only the description and the
            // sort order join the list here.
            fProperties.Add(propDescription);
            fProperties.Add(propSortOrder);

            // These are default texts; the goal and group constructors overwrite the title
            // afterwards.
            propTitle.AsWideString = "Summary Section Title";
            propDescription.AsWideString = "Summary Section Description";
            propPageTemplate.AsWideString = "XHTML_PAGE_SUMMARY";
            fHintTextType = TNwRuntimeHintTextType.htSummarySectionDescription;
        }
        /// <summary>
        /// Makes n items that all point at the goal and carry its name as their title; n of 0 or
        /// less gives no items, and only n of 3 or 5 gets value bands.
        /// </summary>
        public TNwRuntimeSummarySection(TNwRuntimeModule AOwner, DGoalNode goal, int n) : this(AOwner)
        {
            if (goal != null)
            {
                String Title = goal.GetName();
                propTitle.AsWideString = "Summary" + " - " + Title;
                int nn = n;
                for (int i = 1; i <= nn; i++)
                {
                    TNwRuntimeItem item = NewItem();
                    item.propTitle.AsWideString = Title;
                    item.propTopic.AsTopic = goal;
                    fItems.Add(item);
                }
                // With n = 3 the range -1 to 1 is cut at ±0.5: High is (0.5, 1], Moderate is
                // [-0.5, 0.5] and Low is [-1, -0.5), so each cut point belongs to exactly one
                // band.
                if (n == 3)
                {
                    TNwRuntimeSummaryItem sumItem;
                    // The cast holds because NewItem in this class always returns a
                    // TNwRuntimeSummaryItem.
                    sumItem = fItems[0] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class High";
                    sumItem.propMaxValue.AsFloat = 1.0;
                    sumItem.propMaxIncludeValue.AsBoolean = true;
                    sumItem.propMinValue.AsFloat = 0.5;
                    sumItem.propMinIncludeValue.AsBoolean = false;
                    sumItem = fItems[1] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class Moderate";
                    sumItem.propMaxValue.AsFloat = 0.5;
                    sumItem.propMaxIncludeValue.AsBoolean = true;
                    sumItem.propMinValue.AsFloat = -0.5;
                    sumItem.propMinIncludeValue.AsBoolean = true;
                    sumItem = fItems[2] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class Low";
                    sumItem.propMaxValue.AsFloat = -0.5;
                    sumItem.propMaxIncludeValue.AsBoolean = false;
                    sumItem.propMinValue.AsFloat = -1.0;
                    sumItem.propMinIncludeValue.AsBoolean = true;
                }
                // With n = 5 the cuts are at ±0.67 and ±0.33: Very High (0.67, 1], High (0.33,
                // 0.67], Moderate [-0.33, 0.33], Low [-0.67, -0.33) and Very Low [-1, -0.67),
                // again with each cut in one band only.
                if (n == 5)
                {
                    TNwRuntimeSummaryItem sumItem;
                    sumItem = fItems[0] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class Very High";
                    sumItem.propMaxValue.AsFloat = 1.0;
                    sumItem.propMaxIncludeValue.AsBoolean = true;
                    sumItem.propMinValue.AsFloat = 0.67;
                    sumItem.propMinIncludeValue.AsBoolean = false;
                    sumItem = fItems[1] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class High";
                    sumItem.propMaxValue.AsFloat = 0.67;
                    sumItem.propMaxIncludeValue.AsBoolean = true;
                    sumItem.propMinValue.AsFloat = 0.33;
                    sumItem.propMinIncludeValue.AsBoolean = false;
                    sumItem = fItems[2] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class Moderate";
                    sumItem.propMaxValue.AsFloat = 0.33;
                    sumItem.propMaxIncludeValue.AsBoolean = true;
                    sumItem.propMinValue.AsFloat = -0.33;
                    sumItem.propMinIncludeValue.AsBoolean = true;
                    sumItem = fItems[3] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class Low";
                    sumItem.propMaxValue.AsFloat = -0.33;
                    sumItem.propMaxIncludeValue.AsBoolean = false;
                    sumItem.propMinValue.AsFloat = -0.67;
                    sumItem.propMinIncludeValue.AsBoolean = true;
                    sumItem = fItems[4] as TNwRuntimeSummaryItem;
                    sumItem.propTitle.AsWideString = Title + " - " + "Class Very Low";
                    sumItem.propMaxValue.AsFloat = -0.67;
                    sumItem.propMaxIncludeValue.AsBoolean = false;
                    sumItem.propMinValue.AsFloat = -1.0;
                    sumItem.propMinIncludeValue.AsBoolean = true;
                }
            }
        }
        /// <summary>
        /// Makes one item per child of the group, in child order, each titled with that child's
        /// name; an empty group gives no items.
        /// </summary>
        public TNwRuntimeSummarySection(TNwRuntimeModule AOwner, DGoalGroupNode group) : this(AOwner)
        {
            if (group != null)
            {
                propTitle.AsWideString = group.GetName();
                int nn = group.ChildrenCount() - 1;
                for (int i = 0; i <= nn ; i++)
                {
                    TNwRuntimeItem item = NewItem();
                    // The next line reads the name of the cast result, so every child of the group
                    // must be a DBossNode.
                    DBossNode boss = group.GetChild(i) as DBossNode;
                    item.propTitle.AsWideString = boss.GetName();
                    item.propTopic.AsTopic = boss;
                    fItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Chooses the BuildContent order: 0 keeps list order, 1 and 2 sort ascending by evaluated
        /// value, and 3 and 4 sort ascending by data dissatisfaction. Within each of those pairs
        /// both values act the same here. With any other value only items excluded from sorting are
        /// shown.
        /// </summary>
        public TNwRuntimeProperty propSortOrder { get; }

        public override String BuildContent()
        {
            TNwRuntimeSummaryItem runtimeSummaryItem;
            double dataDissatisfaction;
            DBossNode boss;
            String result;
            int key, iii, jjj, ii, jj;
            bool MeetsCriteria;
            StringBuilder contents = new StringBuilder("<table class=\"summary_section\">");
            // In dev mode with a current item, only that item's content is rendered, with no
            // criteria check and no sorting.
            if (itsModule.DevMode() && cItem != null)
            {
                contents.AppendLine("<tr><td>");
                contents.AppendLine(itsModule.ProcessPageTag((cItem as TNwRuntimeSummaryItem).propContent.AsWideString));
                contents.AppendLine("</td></tr>");
            }
            else
            {
                // The keys decide the output order: negative infinity for unsorted modes, or the
                // evaluated value or dissatisfaction, paired with the item index so that every
                // key is unique.
                SortedDictionary<Tuple<double, int>, Object> sortedDataDissatisfaction = new SortedDictionary<Tuple<double, int>, Object>();
                try
                {
                    // The order type is read once, before the loop, and applies to every item.
                    int orderType = propSortOrder.AsInteger;
                    ii = ItemCount();
                    jj = ii - 1;
                    for (iii = 0; iii <= jj; iii++)
                    {
                        runtimeSummaryItem = Items[iii] as TNwRuntimeSummaryItem;
                        // An item that fails its criteria stays in only if it has non-empty
                        // anti-content, because that text is shown in its place; an item with
                        // neither is left out.
                        if (!runtimeSummaryItem.MeetsCriteria())
                        {
                            key = (runtimeSummaryItem.propAntiContent.AsWideString == null ? 0 : runtimeSummaryItem.propAntiContent.AsWideString.Length);
                            MeetsCriteria = key > 0;
                        }
                        else
                        {
                            MeetsCriteria = true;
                        }
                        if (MeetsCriteria)
                        {
                            if (!runtimeSummaryItem.propExcludeFromSort.AsBoolean)
                            {
                                switch (orderType)
                                {
                                    // Sort order 0 gives every item the lowest value, so items
                                    // keep their list order.
                                    case 0:
                                        sortedDataDissatisfaction.Add(Tuple.Create(double.NegativeInfinity, iii), runtimeSummaryItem);
                                        break;
                                    case 1:
                                    case 2:
                                        boss = runtimeSummaryItem.propTopic.AsTopic;
                                        // An item with no topic is left out in orders 1 to 4.
                                        if (boss != null)
                                        {
                                            dataDissatisfaction = boss.Evaluate();
                                            // A value of double.MaxValue leaves the item out. E.g.
                                            // item values 0.4, -0.2 and 0.4 render in the order
                                            // item 1, item 0, item 2, with the index settling the
                                            // tie.
                                            if (dataDissatisfaction != double.MaxValue)
                                                sortedDataDissatisfaction.Add(Tuple.Create(dataDissatisfaction, iii), runtimeSummaryItem);
                                        }
                                        break;
                                    case 3:
                                    case 4:
                                        boss = runtimeSummaryItem.propTopic.AsTopic;
                                        if (boss != null)
                                        {
                                            // Evaluate runs before DataDissatisfaction is read;
                                            // unlike orders 1 and 2, an unknown value does not
                                            // drop the item here.
                                            boss.Evaluate();
                                            dataDissatisfaction = boss.DataDissatisfaction();
                                            // Negative dissatisfaction is clamped to 0, so such
                                            // items tie at 0 and fall back to list order.
                                            if (dataDissatisfaction < 0) dataDissatisfaction = 0;
                                            sortedDataDissatisfaction.Add(Tuple.Create(dataDissatisfaction, iii), runtimeSummaryItem);
                                        }
                                        break;
                                }
                            }
                            else
                                sortedDataDissatisfaction.Add(Tuple.Create(double.NegativeInfinity, iii), runtimeSummaryItem);

                        }
                    }
                    // Keys are numbers, so the order is numeric, with ties kept in list order.
                    foreach (KeyValuePair<Tuple<double, int>, Object> item in sortedDataDissatisfaction)
                    {
                        key = (item.Key == null ? 0 : item.Key.Item2);
                        if (key > -1)
                        {
                            runtimeSummaryItem = item.Value as TNwRuntimeSummaryItem;
                            // Criteria are checked again to choose the text: anti-content for an
                            // item that fails, content for one that passes.
                            if (!runtimeSummaryItem.MeetsCriteria())
                            {
                                jjj = (runtimeSummaryItem.propAntiContent.AsWideString == null ? 0 : runtimeSummaryItem.propAntiContent.AsWideString.Length);
                                if (jjj > 0)
                                {
                                    itsModule.MakeCurrent(runtimeSummaryItem);
                                    contents.AppendLine("<tr><td>");
                                    contents.AppendLine(itsModule.ProcessPageTag(runtimeSummaryItem.propAntiContent.AsWideString));
                                    contents.AppendLine("</td></tr>");
                                    itsModule.MakeCurrent(null);
                                }
                            }
                            else
                            {
                                itsModule.MakeCurrent(runtimeSummaryItem);
                                contents.AppendLine("<tr><td>");
                                contents.AppendLine(itsModule.ProcessPageTag(runtimeSummaryItem.propContent.AsWideString));
                                contents.AppendLine("</td></tr>");
                            }
                        }
                    }
                }
                finally
                {
                    // Clear runs in finally, so the dictionary is emptied even when rendering
                    // throws.
                    sortedDataDissatisfaction.Clear();
                }
            }
            result = contents.ToString();
            return result;
        }
        public override String CurrentPage()
        {
            return itsModule.ProcessPageTag(propPageTemplate.AsWideString);
        }
        /// <summary>
        /// Reads, in the order SaveToStream writes them after its leading version int: the base
        /// data, the sort order, the nine extra properties, the marker checked by ReadVersion, then
        /// an item count and that many items.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            TNwRuntimeSummaryItem item;
            base.LoadFromStream(stream);
            propSortOrder.LoadFromStream(stream);

            propSumSecExtra0.LoadFromStream(stream);
            propSumSecExtra1.LoadFromStream(stream);
            propSumSecExtra2.LoadFromStream(stream);
            propSumSecExtra3.LoadFromStream(stream);
            propSumSecExtra4.LoadFromStream(stream);
            propSumSecExtra5.LoadFromStream(stream);
            propSumSecExtra6.LoadFromStream(stream);
            propSumSecExtra7.LoadFromStream(stream);
            propSumSecExtra8.LoadFromStream(stream);
            stream.ReadVersion(0, "TNwRuntimeSummarySection.LoadFromStream");
            // The count becomes a last index, so a count of 0 gives nn = -1 and no items are read.
            int nn = stream.ReadInt() - 1;
            for (int i = 0; i <= nn; i++ )
            {
                // The cast holds because NewItem always returns a TNwRuntimeSummaryItem; the item
                // gets its slot before its own data is read.
                item = (TNwRuntimeSummaryItem)NewItem();
                Items[i] = item;
                item.LoadFromStream(stream);
            }

        }
        /// <summary>
        /// The casts to TNwRuntimeSummaryItem in the constructors, BuildContent and LoadFromStream
        /// all depend on this return type.
        /// </summary>
        public override TNwRuntimeItem NewItem()
        {
            return new TNwRuntimeSummaryItem(this, null);
        }
        public override void SaveToStream(ref Stream stream)
        {
            stream.WriteInt(2); // stream file version
            base.SaveToStream(ref stream);
            propSortOrder.SaveToStream(ref stream);
            propSumSecExtra0.SaveToStream(ref stream);
            propSumSecExtra1.SaveToStream(ref stream);
            propSumSecExtra2.SaveToStream(ref stream);
            propSumSecExtra3.SaveToStream(ref stream);
            propSumSecExtra4.SaveToStream(ref stream);
            propSumSecExtra5.SaveToStream(ref stream);
            propSumSecExtra6.SaveToStream(ref stream);
            propSumSecExtra7.SaveToStream(ref stream);
            propSumSecExtra8.SaveToStream(ref stream);
            // This 0 sits where LoadFromStream calls ReadVersion(0, ...), between the extra
            // properties and the item count.
            stream.WriteInt(0);
            // The count goes before the items so the loader knows how many to read; e.g. 3 items
            // write 3 and then items 0 to 2.
            int nn = ItemCount();
            stream.WriteInt(nn);
            nn--;
            for (int i = 0; i <= nn; i++)
                Items[i].SaveToStream(ref stream);
        }
        public override int UpdateStatus()
        {
            // The status array is resized to length 0, so the section reports no status entries.
            Array.Resize(ref status, 0);
            return 0;
        }
    }

}
