/*
 * Controls a taxonomy tree picker that shows one term set from the configuration site's taxonomy
 * session. The constructor wires the view's LoadTree event to LoadTermSet, which shows either the
 * term set or a chosen term as the root with one level of children. It wires the tree's ExpandNode
 * event to ExpandNodeEvent, which supplies a node's children as it is opened. Both handlers run
 * under elevated privileges and locate the term set the same way, from the view's TermStoreId and
 * TermSetId. GetxcNodeElement turns each term into a node whose icon reflects the term's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using cpPresenter.IView;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
namespace cpPresenter.Presenter
{
    public class xcTaxonomyPickerCtrl : xcBaseController
    {
        private const string NODE_KEY = "MetadataType";
        /// <summary>
        /// TermSet and Term are the node types given to new nodes; ExpandNodeEvent reads them back
        /// from the expanded node's Level to decide which children to load.
        /// </summary>
        private const string NODE_TYPE_TERMSTORE = "TermStore";
        private const string NODE_TYPE_GROUP = "Group";
        private const string NODE_TYPE_TERMSET = "TermSet";
        private const string NODE_TYPE_TERM = "Term";

        private ITaxonomyPickerView iView;

        public xcTaxonomyPickerCtrl(ITaxonomyPickerView view, String uniqueId)
            : base(view)
        {
            this.iView = view;

            // Attaching Events
            this.iView.LoadTree += LoadTermSet;
            // Terms are loaded one level at a time, so deeper levels depend on this handler.
            this.iView.TreeView.ExpandNode += ExpandNodeEvent;
        }
        private void ExpandNodeEvent(Object obj, xcNodeExpandeInfo evt)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                IxcCPTaxonomySession tsSess = SPAccessC.GetTaxonomySession(SPAccessC.GetCPConfigurationSite().Site);
                IxcCPTermSet termSet = null;
                Guid termStoreId = this.iView.TermStoreId;
                // With no store set, each store is asked in turn and the first that returns the
                // term set wins; a term set found in no store leaves termSet null.
                if (this.iView.TermStoreId == Guid.Empty)
                {
                    foreach (IxcCPTermStore ts in tsSess.TermStores)
                    {
                        termSet = ts.GetTermSet(this.iView.TermSetId);
                        if (termSet != null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // First throws InvalidOperationException when no term store has the given Id.
                    termSet = tsSess.TermStores.Where(termStore => termStore.Id == this.iView.TermStoreId).First().GetTermSet(this.iView.TermSetId);
                }
                List<xcNodeElement> children = new List<xcNodeElement>();
                // Any other level yields an empty list, which still replaces the tree's node
                // elements.
                if (evt.Level == NODE_TYPE_TERMSET || evt.Level == NODE_TYPE_TERM)
                {
                    if (evt.Level == NODE_TYPE_TERMSET)
                    {
                        foreach (IxcCPTerm cpTerm in termSet.Terms)
                        {
                            children.Add(GetxcNodeElement(cpTerm));
                        }
                    }
                    else if (evt.Level == NODE_TYPE_TERM)
                    {
                        // The expanded term's Id arrives as evt.Value and is parsed into a Guid to
                        // find the term within the term set.
                        foreach (IxcCPTerm cpTerm in termSet.GetTerm(new Guid(evt.Value.ToString())).Terms)
                        {
                            children.Add(GetxcNodeElement(cpTerm));
                        }
                    }
                }
                this.iView.TreeView.NodeElements = children;
            });
        }

        private void LoadTermSet(Object obj, EventArgs evt)
        {
            xcNodeElement xcNodeElement = null;
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                IxcCPTaxonomySession tsSess = SPAccessC.GetTaxonomySession(SPAccessC.GetCPConfigurationSite().Site);
                IxcCPTermSet termSet = null;
                Guid termStoreId = this.iView.TermStoreId;
                if (this.iView.TermStoreId == Guid.Empty)
                {
                    foreach (IxcCPTermStore ts in tsSess.TermStores)
                    {
                        termSet = ts.GetTermSet(this.iView.TermSetId);
                        if (termSet != null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    termSet = tsSess.TermStores.Where(termStore => termStore.Id == this.iView.TermStoreId).First().GetTermSet(this.iView.TermSetId);
                }
                if (termSet != null)
                {
                    Guid termId = this.iView.TermId;
                    // A set TermId roots the tree at that term with its direct children; otherwise
                    // the term set is the root with its top-level terms.
                    if (termId != Guid.Empty)
                    {
                        IxcCPTerm cpTerm = termSet.GetTerm(termId);
                        xcNodeElement = GetxcNodeElement(cpTerm);
                        foreach (IxcCPTerm cpChildTerm in cpTerm.Terms)
                        {
                            xcNodeElement.Add(GetxcNodeElement(cpChildTerm));
                        }
                    }
                    else
                    {
                        xcNodeElement = new xcNodeElement(termSet.Name, termSet.Id, NODE_TYPE_TERMSET);
                        // The term set icon shows whether the set is available for tagging.
                        if (termSet.IsAvailableForTagging)
                        {
                            xcNodeElement.ImageUrl = "../Images/EMMTermSet.png";
                        }
                        else
                        {
                            xcNodeElement.ImageUrl = "../Images/EMMTermSetDisabled.png";
                        }
                        foreach (IxcCPTerm cpTerm in termSet.Terms)
                        {
                            xcNodeElement.Add(GetxcNodeElement(cpTerm));
                        }
                    }
                }
                // When no term set was found, the tree's current nodes are left unchanged.
                if (xcNodeElement != null)
                {
                    this.iView.TreeView.NodeElements = new List<xcNodeElement>() { xcNodeElement };
                }
            });
        }

        /// <summary>
        /// Later checks override earlier ones, so unavailability for tagging takes precedence over
        /// deprecation. A deprecated, reused, available term gets EMMTermReuseDeprecated. A
        /// deprecated, reused, unavailable term ends with EMMTermReuseDisabled. A deprecated, not
        /// reused, unavailable term ends with EMMTermDisabled.
        /// </summary>
        private xcNodeElement GetxcNodeElement(IxcCPTerm cpTerm)
        {
            xcNodeElement nodeElement = new xcNodeElement(cpTerm.Name, cpTerm.Id, xcTaxonomyPickerCtrl.NODE_TYPE_TERM);
            nodeElement.ImageUrl = "../Images/EMMTerm.png";
            if (cpTerm.IsDeprecated)
            {
                nodeElement.ImageUrl = "../Images/EMMTermDeprecated.png";
            }
            if (cpTerm.IsReused)
            {
                nodeElement.ImageUrl = "../Images/EMMTermReusedSource.png";
            }
            if (cpTerm.IsDeprecated && cpTerm.IsReused)
            {
                nodeElement.ImageUrl = "../Images/EMMTermReuseDeprecated.png";
            }
            if (!cpTerm.IsAvailableForTagging)
            {
                nodeElement.ImageUrl = "../Images/EMMTermDisabled.png";
            }
            if (!cpTerm.IsAvailableForTagging && cpTerm.IsReused)
            {
                nodeElement.ImageUrl = "../Images/EMMTermReuseDisabled.png";
            }
            return nodeElement;
        }
    }
}
