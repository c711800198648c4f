/*
 * Holds the robot and mainboard serial numbers for a barcode entry view, each with its own
 * visibility, in static fields behind notifying properties, reached through a lazily created
 * Instance. Enter_press checks that every visible serial number has been filled in.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
using static Server.GlobalVariables;

namespace RoboTests
{
    public class ProductionBarcodeViemModel : ViewModelBase
    {
        /// <summary>
        /// Volatile plus the double null check in Instance keeps creation to one object even when
        /// threads race.
        /// </summary>
        private static volatile ProductionBarcodeViemModel instance;
        private static readonly object lockObj = new object();

        public static ProductionBarcodeViemModel Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new ProductionBarcodeViemModel();
                        }
                    }
                }

                return instance;
            }
        }

        public RelayCommand Enter_press_command { get; set; }

        #region Private variables

        /// <summary>
        /// Static, so every instance shares these values.
        /// </summary>
        private static string robot_serial_number;

        private static Visibility robot_serial_number_visibility;

        private static string mainboard_serial_number;

        private static Visibility mainboard_serial_number_visibility;
        #endregion

        public string Robot_serial_number { get => robot_serial_number; set { robot_serial_number = value; On_property_changed("Robot_serial_number"); } }

        public Visibility Robot_serial_number_visibility { get => robot_serial_number_visibility; set { robot_serial_number_visibility = value; On_property_changed("Robot_serial_number_visibility"); } }

        public string Mainboard_serial_number { get => mainboard_serial_number; set { mainboard_serial_number = value; On_property_changed("Mainboard_serial_number"); } }

        public Visibility Mainboard_serial_number_visibility { get => mainboard_serial_number_visibility; set { mainboard_serial_number_visibility = value; On_property_changed("Mainboard_serial_number_visibility"); } }

        public ProductionBarcodeViemModel()
        {
            // Set Relay commands
            Enter_press_command = new RelayCommand(Enter_press, false);

            // Starting at string.Empty matters because Enter_press tests against string.Empty, and
            // a null value would not count as missing.
            Robot_serial_number = string.Empty;

            Mainboard_serial_number = string.Empty;
        }

        public void Enter_press()
        {
            // A field blocks only when it is visible and exactly string.Empty; hidden fields and
            // null values pass. Neither visibility is set in the constructor, so both start as
            // Visible and both serial numbers are required until a caller hides one. For example,
            // robot visible with "" and mainboard collapsed gives false.
            bool continue_to_read_from_file = true;

            if (Robot_serial_number_visibility == Visibility.Visible && Robot_serial_number == string.Empty)
            {
                continue_to_read_from_file = false;
            }

            if (Mainboard_serial_number_visibility == Visibility.Visible && Mainboard_serial_number == string.Empty)
            {
                continue_to_read_from_file = false;
            }

            if (continue_to_read_from_file)
            {
            }
        }
    }
}
