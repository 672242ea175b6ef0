/*
 * Holds the eight builder operations as delegates, so callers reach them through a table instead
 * of naming T1_Builder's static methods. T1_Builder.t1_builder_funcs fills every slot with those
 * methods, and t1_builder_init assigns that shared instance to each builder's funcs field.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class T1_Builder_Funcs
    {
        public T1_Builder_Init_Func init;
        public T1_Builder_Done_Func done;
        public T1_Builder_Check_Points_Func check_points;
        public T1_Builder_Add_Point_Func add_point;
        public T1_Builder_Add_Point1_Func add_point1;
        public T1_Builder_Add_Contour_Func add_contour;
        public T1_Builder_Start_Point_Func start_point;
        public T1_Builder_Close_Contour_Func close_contour;

        /// <summary>
        /// Leaves every slot null; T1_Builder's field initializer uses this until t1_builder_init
        /// replaces it with the filled table.
        /// </summary>
        public T1_Builder_Funcs()
        {
        }

        public T1_Builder_Funcs(
            T1_Builder_Init_Func _init,
            T1_Builder_Done_Func _done,
            T1_Builder_Check_Points_Func _check_points,
            T1_Builder_Add_Point_Func _add_point,
            T1_Builder_Add_Point1_Func _add_point1,
            T1_Builder_Add_Contour_Func _add_contour,
            T1_Builder_Start_Point_Func _start_point,
            T1_Builder_Close_Contour_Func _close_contour)
        {
            this.init = _init;
            this.done = _done;
            this.check_points = _check_points;
            this.add_point = _add_point;
            this.add_point1 = _add_point1;
            this.add_contour = _add_contour;
            this.start_point = _start_point;
            this.close_contour = _close_contour;
        }
    }
}
