/*
 * Shows one policy: its fields are bound through a PolicyViewModel, and a risks section is rebuilt
 * in code each time the page appears. The rebuild fetches the risks, sets a header with their
 * count, adds one grid per risk and, when the configuration enables coverages, a coverage table
 * right after each risk. Grids are built on a background task and attached to RisksLayout through
 * BeginInvokeOnMainThread. The clear, the header and each grid are queued in the order the loop
 * produces them.
 */
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateRix.Views
{
    public partial class PolicyDataPage : ContentPage
    {
        public PolicyDataPage(Policy policy)
        {
            InitializeComponent();

            BindingContext = new PolicyViewModel(policy);

            // With no effect date, the caption and its value are both hidden, not shown blank.
            if (string.IsNullOrEmpty(policy.EffectDate))
            {
                EffectText.IsVisible = false;
                EffectDateText.IsVisible = false;
            }
        }

        PolicyViewModel ViewModel => BindingContext as PolicyViewModel;

        /// <summary>
        /// Latest rebuild task; OnAppearing starts a new one only once this is null or completed.
        /// </summary>
        Task _update;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            GAService.TrackPage(GetType().Name);
            // Runs off the UI thread, so every change to the layout below goes through
            // BeginInvokeOnMainThread. Each appearance rebuilds the list from scratch, unless the
            // rebuild of an earlier one is still running.
            if (_update == null || _update.IsCompleted)
                _update = Task.Run(UpdateRisksAndCoverages);
        }

        async Task UpdateRisksAndCoverages()
        {
            // Queued before any grid of this rebuild, so old risks are removed before new ones are
            // added.
            Device.BeginInvokeOnMainThread(() => RisksLayout.Children.Clear());

            var risks = await this.ViewModel.GetPolicyRisks();
            // The header uses the full list before the per-risk loop runs.
            AddHeaderRisks(risks);
            foreach (var risk in risks)
            {
                AddRisk(risk);
                // Coverages are fetched risk by risk and awaited in turn, so each coverage table
                // lands directly under its risk. A risk with no coverages gets no table.
                if (App.CurrentApp.Configuration.IsPolicyCoveragesActive)
                {
                    var coverages = await this.ViewModel.GetPolicyRiskCoverages(risk);
                    if (coverages.Count() > 0)
                    {
                        AddCoverages(coverages);
                    }
                }
            }
        }

        void AddHeaderRisks(IEnumerable<PolicyRisk> risks)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The count appears only for more than one risk: 3 risks give "title (3)", while 1
                // risk or null gives the plain title.
                if (risks != null && risks.Count() > 1)
                {
                    headerRisks.Text = $"{AppResources.InsuredRiskTitle} ({risks.Count()})";
                }
                else
                {
                    headerRisks.Text = AppResources.InsuredRiskTitle;
                }
            });
        }

        void AddRisk(PolicyRisk risk)
        {
            // Two columns: a fixed 125-unit caption and a star column taking the rest for the
            // description. The grid is built off the main thread and only attached on it.
            Grid grid = new Grid
            {
                Style = Application.Current.Resources["ContentsGridStyle"] as Style,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 125 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var descriptionTitleLabel = new Label
            {
                Text = $"{AppResources.InsuredRisk}:",
                Style = Application.Current.Resources["CaptionLabelStyle"] as Style
            };

            var descriptionLabel = new Label
            {
                Text = risk.Description,
                Style = Application.Current.Resources["TextLabelStyle"] as Style
            };

            grid.Children.Add(descriptionTitleLabel, left: 0, top: 0);
            grid.Children.Add(descriptionLabel, left: 1, top: 0);

            Device.BeginInvokeOnMainThread(() => this.RisksLayout.Children.Add(grid));
        }

        void AddCoverages(IEnumerable<PolicyRiskCoverage> coverages)
        {
            Grid grid = new Grid
            {
                Style = Application.Current.Resources["ContentsGridStyle"] as Style
            };
            // One star column for the description and two fixed 70-unit columns for the amounts.
            // Row 0 holds the captions.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var coverageLabel = new Label
            {
                Text = AppResources.Coverage,
                Style = Application.Current.Resources["CaptionLabelStyle"] as Style
            };

            var capitalLabel = new Label
            {
                Text = AppResources.Capital,
                Style = Application.Current.Resources["CaptionLabelStyle"] as Style
            };

            var exemptionLabel = new Label
            {
                Text = AppResources.Exemption,
                Style = Application.Current.Resources["CaptionLabelStyle"] as Style
            };

            grid.Children.Add(coverageLabel, left: 0, top: 0);
            grid.Children.Add(capitalLabel, left: 1, top: 0);
            grid.Children.Add(exemptionLabel, left: 2, top: 0);

            // Coverage rows start at 1, below the captions; each adds an Auto row first, so 2
            // coverages give rows 0, 1 and 2.
            int count = 1;
            foreach (var coverage in coverages)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var coveragelabel = new Label
                {
                    Text = coverage.Description,
                    Style = Application.Current.Resources["TextLabelStyle"] as Style
                };

                var capitalValueLabel = new Label
                {
                    Text = string.Format(AppResources.Culture, "{0:0.00} €", coverage.Capital),
                    Style = Application.Current.Resources["TextLabelStyle"] as Style,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                var exemptionValueLabel = new Label
                {
                    Text = string.Format(AppResources.Culture, "{0:0.00} €", coverage.Exemption),
                    Style = Application.Current.Resources["TextLabelStyle"] as Style,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                grid.Children.Add(coveragelabel, left: 0, top: count);
                grid.Children.Add(capitalValueLabel, left: 1, top: count);
                grid.Children.Add(exemptionValueLabel, left: 2, top: count);

                count++;
            }

            Device.BeginInvokeOnMainThread(() => this.RisksLayout.Children.Add(grid));
        }
    }
}
