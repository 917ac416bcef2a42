/*
 * Pauses a model's timed auto-save on construction and resumes it on Dispose, for use in a using
 * block; a null model makes both do nothing.
 */
using telrara.Model;
using System;

namespace zennoren
{
    public class AutoSaveDisabler : IDisposable
    {
        private readonly IModel _model = null;

        public AutoSaveDisabler(IModel model)
        {
            if (model != null)
            {
                _model = model;
                _model.PauseTimeAutoSaveProject();
            }
            
        }

        public void Dispose()
        {
            _model?.ResumeTimeAutoSaveProject();
        }
    }
}
