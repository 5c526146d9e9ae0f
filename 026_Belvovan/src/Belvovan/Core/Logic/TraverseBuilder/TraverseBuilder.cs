/*
 * Pairs an abstract traverse builder with a director that fills it in a fixed order: BuildTree,
 * then SetOperationCode, then SetTaskId. Each concrete builder creates the traverse in its
 * constructor and exposes it through TraverseProduct. Disposing the builder disposes that
 * traverse.
 */
using System;
using System.Collections.Generic;
using Belvovan.CPCommon;
using galsaRio.Logic;
using Belvovan.SPAccessCore;

namespace Belvovan.Core.Logic.TraverseBuilder
{
    public abstract class TraverseBuilder: IDisposable
    {
      protected galsaRio.Logic.Traverse _traverse;
        public galsaRio.Logic.Traverse TraverseProduct
        {
            get { return _traverse; }
        }
        public abstract List<PTTreeNode> BuildTree();
        public abstract void SetOperationCode();
        public virtual void SetTaskId(string taskId)
        {
            // This depends on a derived constructor having already assigned _traverse.
            _traverse.taskID = taskId;
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose skips the traverse when none was created.
                if (_traverse != null)
                {
                    _traverse.Dispose();
                }
            }
        }        
    }

    public class TraverseDirector
    {
        TraverseBuilder _traverseBuilder;
        public TraverseDirector(TraverseBuilder traverseBuilder)
        {
            _traverseBuilder = traverseBuilder;
        }
        public void Construct(string taskID)
        {
            // The returned list is discarded here, so builders must store the selection on the
            // traverse themselves.
            _traverseBuilder.BuildTree();
            _traverseBuilder.SetOperationCode();
            _traverseBuilder.SetTaskId(taskID);
        }
    }    
}
