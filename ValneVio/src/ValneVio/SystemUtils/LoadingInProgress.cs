using System.Collections.Generic;

namespace ValneVio.SystemUtils
{
    /// <summary>
    /// Простые методы для отображения состояния загрузок
    /// </summary>
    public class LoadingInProgress
    {
        /// <summary>
        /// Static state: one progress display per process; every method is a no-op until Init sets
        /// a receiver.
        /// </summary>
        private static IProgressReceiver progressBar = null;

        /// <summary>
        /// Stack of open stages; the last entry is the innermost stage and the only one NextStep
        /// advances.
        /// </summary>
        private static List<StepGroup> processList = new List<StepGroup>();
        
        private sealed class StepGroup
        {
            public List<float> stepLengths = new List<float>();
        }
        /// <summary>
        /// Fraction in 0..1 accumulated from step lengths; shown as (int)(progress * 100), so 1/3
        /// reports 33.
        /// </summary>
        private static float progress = 0;
        /// <summary>
        /// Set by End so the parent's next NextStep only pops its step: the nested stage already
        /// added that step's full length.
        /// </summary>
        private static bool neverToggleGoNextStep = false;   // чтобы не было двойного NextStep

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="pProgressBar">Задание, которое будет получать состояние</param>
        public static void Init(IProgressReceiver pProgressBar)
        {
            progressBar = pProgressBar;
            progress = 0;
            neverToggleGoNextStep = false;
        }
        /// <summary>
        /// Деинициализация
        /// </summary>
        public static void Uninit()
        {
            processList.Clear();
            progressBar = null;
            progress = 0;

            neverToggleGoNextStep = false;
        }
        /// <summary>
        /// Запуск одного режима прогресса, где все шаги равнозначны
        /// </summary>
        /// <param name="stepCounts">Количество шагов</param>
        public static void Begin(int stepCounts)
        {
            if (!IsRunning)
                return;

            // With zero steps the top-level step is 1/0, Infinity, but no steps are stored, so
            // nothing is ever reported.
            if(stepCounts < 0)
            {
                stepCounts = 0;
            }

            float step = 0;
    

            // A top-level stage spans the whole bar: 4 steps give 0.25 each.
            if (processList.Count == 0)
            {
                step = (float)1 / stepCounts;
            }
            else
            {
                // A nested stage splits the parent's current step: a parent step of 0.25 and 5
                // steps give 0.05 each.
                StepGroup topStepList = processList[processList.Count - 1];
                if(topStepList.stepLengths.Count != 0)
                    step = topStepList.stepLengths[0] / stepCounts;
                
            }

            StepGroup stepList = new StepGroup();
            for(int i = 0; i < stepCounts; i++)
                stepList.stepLengths.Add(step);
            processList.Add(stepList);
        }
        /// <summary>
        /// Запуск одного режима прогресса, с указанием длинн каждого шага.
        /// Выбор значений длинн происходит в пользовательской функции, число может быть аналогично условным величинам шагов.
        /// Например, для трёх шагов массив длинн может быть [1, 0.5, 2]
        /// </summary>
        /// <param name="stepsLenghts">Длины шагов</param>
        public static void Begin(float[] stepsLenghts)
        {
            if (!IsRunning)
                return;

            // Lengths are taken as given and are not rescaled to the parent, so at top level they
            // should sum to 1 for the bar to end at 100.
            StepGroup stepList = new StepGroup();
            foreach (float lenght in stepsLenghts)
            {
                stepList.stepLengths.Add(lenght);
            }
            processList.Add(stepList);
        }
        /// <summary>
        /// Перейти на новый шаг
        /// </summary>
        public static void NextStep()
        {
            if (!IsRunning)
                return;

            if (processList.Count == 0)
                return;
            if (processList[processList.Count - 1].stepLengths.Count == 0)
                return;

            // Skipping the add keeps the parent step from being counted twice after a nested End.
            if (neverToggleGoNextStep == true)
            {   // чтобы не было двойного NextStep
                neverToggleGoNextStep = false;
            }
            else
            {
                progress += (float)processList[processList.Count - 1].stepLengths[0];
                progressBar.SetProgress((int)(progress * 100));
            }
            // Steps are consumed from the front, so index 0 is always the current step.
            processList[processList.Count - 1].stepLengths.RemoveAt(0);

        }
        /// <summary>
        /// Закрыть последний режим задания прогресса
        /// </summary>
        public static void End()
        {
            if (!IsRunning)
                return;

            if (processList.Count == 0)
                return;

            // Finishing the remaining steps makes an early End still add the stage's whole share.
            if(processList[processList.Count - 1].stepLengths.Count != 0)
            {
                int count = processList[processList.Count - 1].stepLengths.Count;
                for (int i = 0; i < count; i++)
                {
                    NextStep();
                }
            }

            processList.RemoveAt(processList.Count - 1);
            // Set even when no parent stage exists; the next Begin/NextStep pair then skips one
            // step's progress.
            neverToggleGoNextStep = true;
        }

        /// <summary>
        /// Используется ли задание прогресса
        /// </summary>
        public static bool IsRunning { get { return (progressBar != null); } }
    }
}
