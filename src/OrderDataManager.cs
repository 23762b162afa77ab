/*
 * Copies new orders from the Exchange table into summary rows in elriria_weborder, and reads them
 * back as ElriRiaWebOrder objects. parseNewWebOrders reads every Exchange row that has no summary
 * row yet. It then passes each one to parseNewWebOrder, which calls the order's Assign and inserts
 * one row keyed by the Exchange ID, so that order is skipped on later runs. getOrderList joins the
 * two tables, filters by status and by an optional column prefix, and returns the rows newest
 * first. All commands share GWO.connection.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Collections.ObjectModel;

namespace ValleRio
{
    public static class OrderDataManager
    {
        /// <summary>
        /// Prefixes each message with the class name and forwards it to GWOGlobal.debug.
        /// </summary>
        static void debug(string s)
        {
            GWOGlobal.debug("OrderDataManager DEBUG: " + s);
        }

        /// <summary>
        /// parses unprocessed exchange orders and 
        /// puts them into the elriria_weborder database table
        /// for later reference
        /// </summary>
        public static void parseNewWebOrders()
        {

            debug("parseNewWebOrders(): Beginning");

            List<ElriRiaWebOrder> orders = new List<ElriRiaWebOrder>();
            

             SqlCommand command = null;
             SqlDataReader dataReader = null;

            debug("parseNewWebOrders() :EstablishSqlConnectionAndRun...");
             try
             {

                 // The NOT IN subquery keeps only Exchange rows without an elriria_weborder row.
                 // Orders that parseNewWebOrder skips get no row, so they are read again on every
                 // run.
                 string SQL = "SELECT ID,Data,Comment FROM Exchange WHERE Exchange.ID NOT IN (SELECT weborderID FROM elriria_weborder)";
                 command = new SqlCommand(SQL, GWO.connection);


                 dataReader = command.ExecuteReader();
                 while (dataReader.Read())
                 {
                         ElriRiaWebOrder order = new ElriRiaWebOrder();

            debug("Found new unprocessed order .. exchange.id=" + dataReader["ID"]);

                         order.ID = Convert.ToInt64(dataReader["ID"]);
                         // Convert.ToString turns a DBNull Data or Comment into an empty string
                         // rather than failing.
                         order.xml = Convert.ToString(dataReader["Data"]);
                         order.Comment = Convert.ToString(dataReader["Comment"]);
                        
                    // Rows are only collected here. The inserts run after the reader is closed, so
                    // no insert uses GWO.connection while this reader is open.
                    orders.Add(order);

                    


                 }

                 //close db objects after we've run it
                 dataReader.Close();

             }
             finally
             {
                 // Closes the reader when ExecuteReader or Read throws. There is no catch, so the
                 // exception reaches the caller and no orders from this run are saved.
                 if (dataReader != null)
                     dataReader.Close();
             }

            //iterate through order list and call insert function for each one which records new order data
             foreach (ElriRiaWebOrder order in orders)
                 parseNewWebOrder(order);
 
        }


        private static void parseNewWebOrder(ElriRiaWebOrder order)
        {
            // When Assign returns false, nothing is inserted and the Exchange row stays
            // unprocessed.
            if (!order.Assign(order, false)) return;


            string SQL = "INSERT INTO elriria_weborder ";
            SQL += " (weborderid, weborderfullname, webordersource,webordertotalcost,webordershipping, webordercompany, marketplaceordernumber, weborderreference) ";
            SQL += " VALUES ";
            SQL += "  ( @nOrderId, @sFullname, @sSourceDomain, @nOrderTotal, @sShippingMethod, @sCompanyName, @sMarketPlaceOrderNo, @sOrderRef) ";
            SqlCommand command = null;

            

            debug("parseNewWebOrders(): SQL: " + SQL);
           
          
            debug("parseNewWebOrders() :about to save weborder");

            // The reference falls back to Comment when there is no marketplace number. A null or
            // empty MarketPlaceOrderNo with Comment "phone order" gives "phone order"; "123-45"
            // gives "123-45".
            string sOrderRef = (string.IsNullOrEmpty(order.MarketPlaceOrderNo)) ? order.Comment : order.MarketPlaceOrderNo;
            command = new SqlCommand(SQL, GWO.connection);
            command.Parameters.Add("@nOrderId", System.Data.SqlDbType.Int).Value = order.ID; //order row ID
            command.Parameters.Add("@nOrderTotal", System.Data.SqlDbType.Decimal).Value = order.Total;
            command.Parameters.Add("@sFullname", System.Data.SqlDbType.NVarChar).Value = order.FullName;
            command.Parameters.Add("@sCompanyName", System.Data.SqlDbType.NVarChar).Value = order.CompanyName;
            command.Parameters.Add("@sSourceDomain", System.Data.SqlDbType.NVarChar).Value = order.SourceDomain;
            command.Parameters.Add("@sMarketPlaceOrderNo", System.Data.SqlDbType.NVarChar).Value = order.MarketPlaceOrderNo;
            command.Parameters.Add("@sOrderRef", System.Data.SqlDbType.NVarChar).Value = sOrderRef;
            command.Parameters.Add("@sShippingMethod", System.Data.SqlDbType.NVarChar).Value = order.ShippingMethodName;
            // Inserts one row. A failure throws out of parseNewWebOrders, and the orders after it
            // in the list are not saved.
            command.ExecuteNonQuery();
            
            
        }


        /// <summary>
        /// checks that a filter column is a plain column name
        /// so it can be placed in the query text safely
        /// </summary>
        private static bool isValidColumnName(string sColumn)
        {
            // Rejects null as well as empty, so a null sFilterColumn in getOrderList leads to an
            // error rather than an unfiltered query.
            if (string.IsNullOrEmpty(sColumn))
                return false;
            // Accepts one identifier, or two joined by a single dot. "weborderfullname" and
            // "exchange.Comment" pass; "a.b.c", "1col", or any name with spaces, quotes or
            // semicolons fails.
            return Regex.IsMatch(sColumn, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$");
        }


        /// <summary>
        /// retrieves a series of web orders
        /// and returns them as a list of ElriRiaWebOrder objects
        /// </summary>
        /// <param name="sFilterColumn">column upon which to filter</param>
        /// <param name="sFilterValue">value of that column upon which to filter</param>
        /// <param name="nMaxStatusID">maximum order status id (cancelled, processed unprocessed)</param>
        /// <returns></returns>
        public static ObservableCollection<ElriRiaWebOrder> getOrderList(string sFilterColumn, string sFilterValue, int nMaxStatusID)
        {

            debug("getOrderList() is beginning..." + sFilterColumn + " = " + sFilterValue + " status id: " + nMaxStatusID.ToString());

            ObservableCollection<ElriRiaWebOrder> orders = new ObservableCollection<ElriRiaWebOrder>();
            SqlCommand command = null;
            SqlDataReader dataReader = null;
            ElriRiaWebOrder order = null;

           
            
        debug("getOrderList() :EstablishSqlConnectionAndRun...");
             try
             {
                 // The column name goes into the SQL text itself, unlike the value, so it is
                 // checked first. An invalid name logs an error and returns the empty collection.
                 if (sFilterColumn != string.Empty && !isValidColumnName(sFilterColumn))
                 {
                     GWOGlobal.error("getOrderList() Invalid filter column: " + sFilterColumn, "GWO Error");
                     return orders;
                 }


                 //query the order data
                 string SQL = " select Comment,ID,DateCreated,";
                 // Status 0 reads as Unprocessed and 2 as Cancelled; every other value, including
                 // 1, reads as Processed.
                 SQL += " CASE WHEN Status = 0 THEN 'Unprocessed' WHEN Status = 2 THEN 'Cancelled' ELSE  'Processed' END as Status, ";
                 SQL += " weborderfullname as CustomerName, ";
                 SQL += " webordershipping as ShippingMethodName, ";
                 SQL += " webordersource  as SourceDomain, Data ";
                 // The LEFT JOIN keeps Exchange rows not yet copied by parseNewWebOrders. Their
                 // name, shipping and source columns come back null and read as empty strings.
                 SQL += " FROM  exchange LEFT JOIN elriria_weborder ON exchange.id=weborderid ";
                 SQL += " WHERE (status>=@nMinStatusID AND status<=@nMaxStatusID) ";
                 if (sFilterColumn != string.Empty)
                     SQL += " AND " + sFilterColumn + " LIKE @sFilterValue";
                 SQL += " ORDER BY ID DESC";

                 debug(SQL);
                 command = new SqlCommand(SQL, GWO.connection);
                 // A value of 99 sets the range to 0..99, which returns all statuses. Any other
                 // value sets both bounds to itself, so 2 returns only Cancelled rows.
                 if (nMaxStatusID == 99) 
               		command.Parameters.Add("@nMinStatusID", System.Data.SqlDbType.Int).Value = 0; 	
                 else            
                    command.Parameters.Add("@nMinStatusID", System.Data.SqlDbType.Int).Value = nMaxStatusID;
                command.Parameters.Add("@nMaxStatusID", System.Data.SqlDbType.Int).Value = nMaxStatusID;
                if (sFilterColumn != string.Empty)
                    command.Parameters.Add("@sFilterValue", System.Data.SqlDbType.NVarChar).Value = sFilterValue + "%";

                 dataReader = command.ExecuteReader();

                 if (dataReader.HasRows)
                     debug("Has ROWS!");
                 else
                     debug("No rows! Ah god...");

                 while (dataReader.Read())
                 {
                     debug("Reading row " + dataReader["ID"]);
                     order = new ElriRiaWebOrder();

                     // This cast needs ID to come back as a 32-bit int. Any other type throws, and
                     // the catch ends the read.
                     order.ID = (int)dataReader["ID"];
                     order.Date = Convert.ToDateTime(dataReader["DateCreated"]);
                     order.Comment = Convert.ToString(dataReader["Comment"]);
                     order.CustomerName = Convert.ToString(dataReader["CustomerName"]);
                     order.Status = Convert.ToString(dataReader["Status"]);
                     order.SourceDomain = Convert.ToString(dataReader["SourceDomain"]);
                     order.ShippingMethodName = Convert.ToString(dataReader["ShippingMethodName"]);

                     order.xml = Convert.ToString(dataReader["Data"]);
                     orders.Add(order);
                 }


             }
             catch (Exception ex)
             {
                 // The error is logged, not rethrown, so the caller gets only the rows added
                 // before the failure.
                 GWOGlobal.error("getOrderList() Exception whilst reading order list: " + ex.Message, "GWO Error");
             }
             finally
             {

                 if (dataReader != null)
                     dataReader.Close();
             }
                 



            // Never null: the collection is empty after an invalid column, no matches, or an early
            // error.
            return orders;
                
        }
       
 

    }//class
}
