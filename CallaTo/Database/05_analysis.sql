-- 05: the analysis reports of the report dispatcher (TestMailImport.CallStoredProcedure): 501 prSalesAnalysis,
-- 502 prPurchaseAnalysis, 503 prStockAnalysis, 504 prStockAndSales, 505 prTargetVsAchievement, 525 prInvoiceCount.
-- (500 and 531 run the favourite's own SQL text and need no procedure.)
--
-- Each takes the parameters that its execute* method passes (the criteria tokens) and returns one result set
-- (a refcursor: its columns depend on the data), a cross-tab:
--   SL | one column per row group (named as the criteria name the group) | one column per value of the
--   column group (per measure when there are several: "<value> <measure>") | TOTAL (per measure: "TOTAL <measure>")
-- Rows are ordered by the row groups' names; a SUBTOTAL row (column 1 "SUBTOTAL", column 2 the outer group's
-- name) follows each value of the outer row group when subtotals are asked and there are two or more row
-- groups; a GRANDTOTAL row (column 1 "GRANDTOTAL") ends the table. Without a column group the measures are
-- the columns. Empty cells are 0. Quantities are in cases (quantity divided by the item's bottles per case),
-- values are quantity times rate.
--
-- Groups (@RowGroup: one or more, comma-separated, outer first; @ColGroup: one or none), in any case:
--   transaction reports (501, 502, 525): Zone, Area, Customer, CustomerClass, LicenceType, OctroiZone (of the
--     customer; for purchases the customer is the supplier), Distributor, Brand, ItemType, Item, Month, Day
--   stock reports (503, 504): Zone, Area (of the distributor), Distributor, Brand, ItemType, Item
--   505: Salesman, Area, Zone (of the salesman), Brand, Month
--
-- The where clause: the execute* method stores it in STOREDPROCEDUREWHERECLAUSE under @WhereId (its T-SQL
-- text: "double-quoted" string literals such as voucherdate>="01-Dec-2026"); the procedure reads it (and
-- deletes it), turns the double-quoted literals into PostgreSQL's single-quoted ones and applies it to its
-- base, which offers these names (unqualified where they are unique, as on SQL Server):
--   the lines of a transaction report: sales (501, also for its adjustments and primary sales; 525; 505's
--     achievement), purchases (502):
--     distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity, freequantity,
--     chalannumber, chalandate, packing, prst, expirydate
--   the stock rows of 503: stock: distributorid, itemid, stockdate, quantity
--   the distributor/item pairs of 504: stock: distributorid, itemid
--   and, joined to them:
--   PItem: itemid, item, bottlepercase, active, brandid, brand, itemtypeid, itemtype
--   PCustomer (transaction reports): customerid, customer, licenceno, active, areaid, area, zoneid, zone,
--     customerclassid, customerclass, licencetypeid, licencetype, octroizoneid, octroizone
--   PDistributor: distributorid, distributor, erpcode, userid, areaid, area, zoneid, zone, transfercode
-- Each report covers what the user (@UserId) sees: the customers of the user and of every user under them
-- (fnusercustomers) for sales, their distributors (fnuserdistributors) for purchases and stock.
-- Flags (Y, YES, 1, TRUE, T) may be given in any case; dates (@frdt, @todt) as 'dd-Mon-yyyy', quoted or not.

-- the names of the where clause ------------------------------------------------------------------------------

create view vw_analysisitem as
select i.id as itemid, i.name as item, i.bottlepercase, i.active, coalesce(i.brandid, '') as brandid, coalesce(i.brand, '') as brand,
       coalesce(i.itemtypeid, '') as itemtypeid, coalesce(i.itemtype, '') as itemtype
from vw_itemmaster i;

create view vw_analysiscustomer as
select c.id as customerid, c.name as customer, c.licenceno, c.active, coalesce(c.areaid, '') as areaid, coalesce(c.area, '') as area,
       coalesce(z.zoneid, '') as zoneid, coalesce(z.zone, '') as zone,
       coalesce(c.customerclassid, '') as customerclassid, coalesce(c.customerclass, '') as customerclass,
       coalesce(c.licencetypeid, '') as licencetypeid, coalesce(c.licencetype, '') as licencetype,
       coalesce(c.octroizoneid, '') as octroizoneid, coalesce(c.octroizone, '') as octroizone
from vw_customermaster c left join vw_customerareatree z on z.areaid = c.areaid;

create view vw_analysisdistributor as
select d.distributorid, d.distributor, d.erpcode, d.userid, coalesce(d.areaid, '') as areaid, coalesce(a.name, '') as area,
       coalesce(z.zoneid, '') as zoneid, coalesce(z.zone, '') as zone, d.transfercode
from pdistributor d left join subgroupmaster a on a.id = d.areaid left join vw_customerareatree z on z.areaid = d.areaid;

-- the where clause stored under whereid, in PostgreSQL's dialect ('true' when there is none); read once
create function fnanalysiswhere(whereid varchar) returns text language plpgsql as $$
declare
    condition text;
begin
    select s.whereclause into condition from storedprocedurewhereclause s where s.id = fnanalysiswhere.whereid order by s.ctid desc limit 1;
    delete from storedprocedurewhereclause s where s.id = fnanalysiswhere.whereid;
    condition := regexp_replace(coalesce(condition, ''), '"([^"]*)"', '''\1''', 'g');
    condition := regexp_replace(condition, '^\s*and\s+|\s+and\s*$', '', 'gi');
    return coalesce(nullif(trim(condition), ''), 'true');
end $$;

create function fnanalysisflag(flag varchar) returns boolean language sql immutable as $$
    select upper(trim(coalesce(flag, ''))) in ('Y', 'YES', '1', 'TRUE', 'T')
$$;

-- the base of a transaction report: lines (a parenthesised select of sales-like rows) named alias, with
-- PItem, PCustomer and PDistributor, narrowed by condition; one row per line with the group columns
-- (<group>id, <group>), quantity (sale quantity, with the free quantity when promotion), value, invoice
create function fnanalysislines(lines text, alias text, condition text, promotion boolean default false, activeonly boolean default false)
returns text language sql immutable as $f$
    select format($q$
        select coalesce(pcustomer.zoneid, '') as zoneid, coalesce(pcustomer.zone, '') as zone,
               coalesce(pcustomer.areaid, '') as areaid, coalesce(pcustomer.area, '') as area,
               %1$I.customerid, coalesce(pcustomer.customer, %1$I.customerid) as customer,
               coalesce(pcustomer.customerclassid, '') as customerclassid, coalesce(pcustomer.customerclass, '') as customerclass,
               coalesce(pcustomer.licencetypeid, '') as licencetypeid, coalesce(pcustomer.licencetype, '') as licencetype,
               coalesce(pcustomer.octroizoneid, '') as octroizoneid, coalesce(pcustomer.octroizone, '') as octroizone,
               %1$I.distributorid, coalesce(pdistributor.distributor, %1$I.distributorid) as distributor,
               coalesce(pitem.brandid, '') as brandid, coalesce(pitem.brand, '') as brand,
               coalesce(pitem.itemtypeid, '') as itemtypeid, coalesce(pitem.itemtype, '') as itemtype,
               %1$I.itemid, coalesce(pitem.item, %1$I.itemid) as item,
               to_char(%1$I.voucherdate, 'YYYYMM') as monthid, to_char(%1$I.voucherdate, 'Mon-YYYY') as month,
               to_char(%1$I.voucherdate, 'YYYYMMDD') as dayid, to_char(%1$I.voucherdate, 'DD-Mon-YYYY') as day,
               %1$I.distributorid || '/' || %1$I.vouchernumber as invoice,
               %1$I.salequantity + %3$s * %1$I.freequantity as quantity, %1$I.salequantity * %1$I.prst as value,
               coalesce(nullif(pitem.bottlepercase, 0), 1) as bottlepercase
        from %2$s %1$I
        left join vw_analysisitem pitem on pitem.itemid = %1$I.itemid
        left join vw_analysiscustomer pcustomer on pcustomer.customerid = %1$I.customerid
        left join vw_analysisdistributor pdistributor on pdistributor.distributorid = %1$I.distributorid
        where (%4$s) %5$s$q$,
        alias, lines, case when promotion then 1 else 0 end, condition,
        case when activeonly then 'and coalesce(pitem.active, true) and coalesce(pcustomer.active, true)' else '' end)
$f$;

-- the measures that a VALUEQTY-style option asks for: Q cases, U units (bottles), V value, R value per case
-- (in the order given; Q when none)
create function fnanalysismeasures(options varchar, out names text[], out measures text[]) language plpgsql immutable as $$
declare
    letter text;
begin
    names := '{}';
    measures := '{}';
    foreach letter in array regexp_split_to_array(upper(coalesce(options, '')), '') loop
        if letter = 'Q' then
            names := names || 'Cases'::text;
            measures := measures || 'round(coalesce(sum(s.quantity / s.bottlepercase) filter (where $F), 0), 2)'::text;
        elsif letter = 'U' then
            names := names || 'Units'::text;
            measures := measures || 'round(coalesce(sum(s.quantity) filter (where $F), 0), 2)'::text;
        elsif letter = 'V' then
            names := names || 'Value'::text;
            measures := measures || 'round(coalesce(sum(s.value) filter (where $F), 0), 2)'::text;
        elsif letter = 'R' then
            names := names || 'Rate'::text;
            measures := measures || 'round(coalesce(sum(s.value) filter (where $F) / nullif(sum(s.quantity / s.bottlepercase) filter (where $F), 0), 0), 2)'::text;
        end if;
    end loop;
    if cardinality(names) = 0 then
        names := array['Cases'];
        measures := array['round(coalesce(sum(s.quantity / s.bottlepercase) filter (where $F), 0), 2)'];
    end if;
end $$;

-- The cross-tab of a base (a select with the columns <group>id and <group> of each group that groups
-- allows). measures are aggregate expressions over the rows s of the base, with $F where the filter of a
-- column value goes. measurefirst: the values of the column group side by side under each measure (else
-- each value's measures side by side). havingtest: a comparison (">100") that the first measure's row total must
-- pass; topn: only the first N rows; ordertotal: rows by the first measure's total (highest first) instead of
-- by name; descending (null: as just said) turns the order.
create function fnanalysiscrosstab(cursorname text, base text, groups text[], rowgroup text, colgroup text,
    measurenames text[], measures text[], measurefirst boolean default false, subtotal boolean default false,
    havingtest text default '', topn int default 0, ordertotal boolean default false, descending boolean default null)
returns refcursor language plpgsql as $$
declare
    result refcursor := cursorname;
    headers text[];
    r text[];
    c text := lower(trim(coalesce(colgroup, '')));
    g text;
    n int;
    i int;
    m int;
    v int;
    keys text[];
    labels text[];
    keylist text;
    labelkeys text := '';
    ord text;
    detailorder text := '';
    total text := replace(measures[1], '$F', 'true');
    dir text;
    src text := 'select * from b';
    labelcols text := '';
    cells text := '';
    sets text;
    label text;
begin
    select array_agg(trim(x) order by o), array_agg(lower(trim(x)) order by o) into headers, r
    from unnest(string_to_array(coalesce(rowgroup, ''), ',')) with ordinality t(x, o) where trim(x) <> '';
    if r is null then
        raise exception 'no row group: give one or more of %', array_to_string(groups, ', ');
    end if;
    foreach g in array r || case when c = '' then '{}'::text[] else array[c] end loop
        if not g = any(groups) then
            raise exception 'unknown group "%": give one of %', g, array_to_string(groups, ', ');
        end if;
    end loop;
    n := cardinality(r);
    ord := 'grouping(s.' || quote_ident(r[1] || 'id') || ')';
    keylist := (select string_agg('s.' || quote_ident(x || 'id'), ', ') from unnest(r) x);
    for i in 1 .. n loop
        labelkeys := labelkeys || case when i > 1 then ', ' else '' end || format('s.%I, s.%I', r[i] || 'id', r[i]);
        dir := case when descending then ' desc' else '' end;
        if i = n and ordertotal then
            dir := case when descending is false then '' else ' desc' end;
            ord := ord || ', ' || total || dir || format(', s.%I, s.%I', r[i], r[i] || 'id');
            detailorder := detailorder || case when i > 1 then ', ' else '' end || total || dir || format(', s.%I, s.%I', r[i], r[i] || 'id');
        else
            ord := ord || format(', s.%I%s, s.%I', r[i], dir, r[i] || 'id');
            detailorder := detailorder || case when i > 1 then ', ' else '' end || format('s.%I%s, s.%I', r[i], dir, r[i] || 'id');
        end if;
        if i < n then
            ord := ord || format(', grouping(s.%I)', r[i + 1] || 'id');
        end if;
    end loop;

    -- the rows that the having comparison and the top N keep
    if trim(coalesce(havingtest, '')) <> '' or coalesce(topn, 0) > 0 then
        src := format('select * from b s where (%s) in (select %s from b s group by %s %s %s)', keylist, keylist, labelkeys,
                      case when trim(coalesce(havingtest, '')) <> '' then 'having ' || total || ' ' || havingtest else '' end,
                      case when coalesce(topn, 0) > 0 then 'order by ' || detailorder || ' limit ' || topn else '' end);
    end if;

    -- the row-group columns
    for i in 1 .. n loop
        label := format('coalesce(nullif(s.%I, ''''), nullif(s.%I, ''''), ''-'')', r[i], r[i] || 'id');
        labelcols := labelcols || ', ' || case
            when i = 1 then format('case when grouping(s.%I) = 1 then ''GRANDTOTAL''', r[1] || 'id')
                 || case when n > 1 then format(' when grouping(s.%I) = 1 then ''SUBTOTAL''', r[2] || 'id') else '' end
                 || ' else ' || label || ' end'
            when i = 2 then format('case when grouping(s.%I) = 1 then '''' when grouping(s.%I) = 1 then coalesce(nullif(s.%I, ''''), nullif(s.%I, ''''), ''-'') else %s end',
                                   r[1] || 'id', r[2] || 'id', r[1], r[1] || 'id', label)
            else format('case when grouping(s.%I) = 1 then '''' else %s end', r[i] || 'id', label)
        end || format(' as %I', headers[i]);
    end loop;

    -- the value columns: the values of the column group, then the totals
    if c <> '' then
        execute format('with b as (%s), s as (%s) select array_agg(k order by k), array_agg(l order by k) from (select s.%I::text as k, max(s.%I::text) as l from s group by 1) d',
                       base, src, c || 'id', c) into keys, labels;
        if cardinality(measures) = 1 or not measurefirst then
            for v in 1 .. coalesce(cardinality(keys), 0) loop
                for m in 1 .. cardinality(measures) loop
                    cells := cells || ', ' || replace(measures[m], '$F', format('s.%I = %L', c || 'id', keys[v]))
                             || format(' as %I', coalesce(nullif(labels[v], ''), nullif(keys[v], ''), '-')
                                                 || case when cardinality(measures) > 1 then ' ' || measurenames[m] else '' end);
                end loop;
            end loop;
            for m in 1 .. cardinality(measures) loop
                cells := cells || ', ' || replace(measures[m], '$F', 'true')
                         || format(' as %I', 'TOTAL' || case when cardinality(measures) > 1 then ' ' || measurenames[m] else '' end);
            end loop;
        else
            for m in 1 .. cardinality(measures) loop
                for v in 1 .. coalesce(cardinality(keys), 0) loop
                    cells := cells || ', ' || replace(measures[m], '$F', format('s.%I = %L', c || 'id', keys[v]))
                             || format(' as %I', coalesce(nullif(labels[v], ''), nullif(keys[v], ''), '-') || ' ' || measurenames[m]);
                end loop;
                cells := cells || ', ' || replace(measures[m], '$F', 'true') || format(' as %I', 'TOTAL ' || measurenames[m]);
            end loop;
        end if;
    else
        for m in 1 .. cardinality(measures) loop
            cells := cells || ', ' || replace(measures[m], '$F', 'true') || format(' as %I', measurenames[m]);
        end loop;
    end if;

    sets := '(' || labelkeys || ')'
            || case when n > 1 and subtotal then format(', (s.%I, s.%I)', r[1] || 'id', r[1]) else '' end || ', ()';
    open result for execute format(
        'with b as (%s), s as (%s) select case when grouping(s.%I) = 0 then row_number() over (partition by grouping(s.%I) order by %s) end as "SL"%s%s from s group by grouping sets (%s) order by %s',
        base, src, r[n] || 'id', r[n] || 'id', ord, labelcols, cells, sets, ord);
    return result;
end $$;

-- 501 Sales analysis --------------------------------------------------------------------------------------
-- The user's secondary sales (or, SALEDATAFOR: P..., the primary sales: the purchases of the user's
-- distributors). Options: VALUEQTY (Q, U, V, R: see fnanalysismeasures), INVTP (S sales, A adjustments; S when
-- none), SALESMAN (only the customers of that user), SUBTOTAL, HAVING (">100": on the first measure's row
-- total), TOPCLAUSE (N: the first N rows), ORDERBY (TOTAL: by the first measure's total, highest first),
-- ORDER (ASC or DESC: turns the order), TRANSFER (N: leaves out the lines to another distributor, whose
-- customer id is a distributor's transfer code), ACTIVE (Y: active customers and items only),
-- INCLUDEVALIDATION (Y: leaves out lines dated after today), INCLUDEPROMOTION (Y: quantities include the free
-- quantity). DATA and ADDDETAILS are captions of the criteria, not used.
create function prsalesanalysis(rowgroup text, colgroup varchar default '', whereid varchar default '',
    orderclause varchar default '', havingclause varchar default '', dataclause varchar default '', userid varchar default '',
    invtp varchar default '', topclause varchar default '', subtotal varchar default '', orderby varchar default '',
    qtyvaluerate varchar default '', executiveid varchar default '', transfer varchar default '', active varchar default '',
    additionaldetails varchar default '', includedatevalidation varchar default '', includepromotion varchar default '',
    salesdatafor varchar default '')
returns refcursor language plpgsql as $$
declare
    kinds text := upper(coalesce(nullif(trim(invtp), ''), 'S'));
    scope text := case when fnanalysisflag(includedatevalidation) then 'voucherdate < current_date + 1' else 'true' end;
    lines text;
    m record;
begin
    if upper(trim(coalesce(salesdatafor, ''))) like 'P%' then
        scope := scope || format(' and distributorid in (select distributorid from fnuserdistributors(%L))', prsalesanalysis.userid)
                 || case when trim(coalesce(executiveid, '')) <> '' then format(' and distributorid in (select distributorid from fnuserdistributors(%L))', trim(executiveid)) else '' end;
        lines := format('(select * from purchases where %s)', scope);
    else
        scope := scope || format(' and customerid in (select customerid from fnusercustomers(%L))', prsalesanalysis.userid)
                 || case when trim(coalesce(executiveid, '')) <> '' then format(' and customerid in (select customerid from fnusercustomers(%L))', trim(executiveid)) else '' end
                 || case when upper(trim(coalesce(transfer, ''))) = 'N' then ' and customerid not in (select transfercode from distributormaster where transfercode <> '''')' else '' end;
        lines := format('(select * from sales where %s and %s union all select * from othertransaction where %s and %s)',
                        (kinds like '%S%')::text, scope, (kinds like '%A%')::text, scope);
    end if;
    select * into m from fnanalysismeasures(qtyvaluerate);
    return fnanalysiscrosstab('salesanalysis',
        fnanalysislines(lines, 'sales', fnanalysiswhere(whereid), fnanalysisflag(includepromotion), fnanalysisflag(active)),
        array['zone', 'area', 'customer', 'customerclass', 'licencetype', 'octroizone', 'distributor', 'brand', 'itemtype', 'item', 'month', 'day'],
        rowgroup, colgroup, m.names, m.measures, false, fnanalysisflag(subtotal), havingclause,
        nullif(regexp_replace(coalesce(topclause, ''), '\D', '', 'g'), '')::int,
        upper(trim(coalesce(orderby, ''))) = 'TOTAL',
        case upper(trim(coalesce(orderclause, ''))) when 'DESC' then true when 'ASC' then false end);
end $$;

-- 502 Purchase analysis -----------------------------------------------------------------------------------
-- The purchases of the user's distributors. QtyRateUnit: Q, U, V or R (see fnanalysismeasures); HAVING as
-- in 501; PURCHASEAS C: purchases dated by their chalan (receipt) date instead of the voucher date. DataClause
-- is the caption of the criteria, not used.
create function prpurchaseanalysis(rowgroup text, colgroup varchar default '', whereid varchar default '', userid varchar default '',
    qtyrateunit varchar default '', havingclause varchar default '', purchaseas varchar default '', dataclause varchar default '')
returns refcursor language plpgsql as $$
declare
    m record;
begin
    select * into m from fnanalysismeasures(qtyrateunit);
    return fnanalysiscrosstab('purchaseanalysis',
        fnanalysislines(format('(select distributorid, vouchernumber, %s as voucherdate, customerid, itemid, salequantity, freequantity,
                                        chalannumber, chalandate, packing, prst, expirydate
                                 from purchases where distributorid in (select distributorid from fnuserdistributors(%L)))',
                               case when upper(trim(coalesce(purchaseas, ''))) like 'C%' then 'coalesce(chalandate, voucherdate)' else 'voucherdate' end,
                               prpurchaseanalysis.userid),
                        'purchases', fnanalysiswhere(whereid)),
        array['zone', 'area', 'customer', 'customerclass', 'licencetype', 'octroizone', 'distributor', 'brand', 'itemtype', 'item', 'month', 'day'],
        rowgroup, colgroup, m.names, m.measures, false, false, havingclause);
end $$;

-- 525 Invoice count ---------------------------------------------------------------------------------------
-- The number of invoices (distinct distributor and voucher number) of the user's sales; SALESMAN: only the
-- customers of that user; SUBTOTAL; ORDERBY TOTAL: by the row's count, highest first.
create function prinvoicecount(rowgroup text, colgroup varchar default '', whereid varchar default '', userid varchar default '',
    subtotal varchar default '', orderby varchar default '', executiveid varchar default '')
returns refcursor language plpgsql as $$
begin
    return fnanalysiscrosstab('invoicecount',
        fnanalysislines(format('(select * from sales where customerid in (select customerid from fnusercustomers(%L))%s)', prinvoicecount.userid,
                               case when trim(coalesce(executiveid, '')) <> '' then format(' and customerid in (select customerid from fnusercustomers(%L))', trim(executiveid)) else '' end),
                        'sales', fnanalysiswhere(whereid)),
        array['zone', 'area', 'customer', 'customerclass', 'licencetype', 'octroizone', 'distributor', 'brand', 'itemtype', 'item', 'month', 'day'],
        rowgroup, colgroup, array['Invoices'], array['count(distinct s.invoice) filter (where $F)'], false, fnanalysisflag(subtotal), '', 0,
        upper(trim(coalesce(orderby, ''))) = 'TOTAL');
end $$;

-- the columns of the stock reports' base: a distributor and item (named stock), with PItem and PDistributor
create function fnanalysisstockgroups(alias text) returns text language sql immutable as $$
    select format('pdistributor.zoneid, pdistributor.zone, pdistributor.areaid, pdistributor.area,
                   %1$I.distributorid, coalesce(pdistributor.distributor, %1$I.distributorid) as distributor,
                   coalesce(pitem.brandid, '''') as brandid, coalesce(pitem.brand, '''') as brand,
                   coalesce(pitem.itemtypeid, '''') as itemtypeid, coalesce(pitem.itemtype, '''') as itemtype,
                   %1$I.itemid, coalesce(pitem.item, %1$I.itemid) as item, coalesce(nullif(pitem.bottlepercase, 0), 1) as bottlepercase', alias)
$$;

-- 503 Stock analysis --------------------------------------------------------------------------------------
-- The stock of the user's distributors as on @frdt (for each distributor and item the latest stock row on or
-- before it, among the rows that the where clause keeps), in cases.
create function prstockanalysis(rowgroup text, colgroup varchar default '', whereid varchar default '', frdt varchar default '',
    userid varchar default '')
returns refcursor language plpgsql as $$
begin
    return fnanalysiscrosstab('stockanalysis',
        format('select distinct on (stock.distributorid, stock.itemid) %s, stock.quantity
                from stock left join vw_analysisitem pitem on pitem.itemid = stock.itemid
                left join vw_analysisdistributor pdistributor on pdistributor.distributorid = stock.distributorid
                where stock.distributorid in (select distributorid from fnuserdistributors(%L)) and stock.stockdate <= %L::date and (%s)
                order by stock.distributorid, stock.itemid, stock.stockdate desc',
               fnanalysisstockgroups('stock'), prstockanalysis.userid, coalesce(nullif(btrim(frdt, ' "'), ''), current_date::text), fnanalysiswhere(whereid)),
        array['zone', 'area', 'distributor', 'brand', 'itemtype', 'item'],
        rowgroup, colgroup, array['Cases'], array['round(coalesce(sum(s.quantity / s.bottlepercase) filter (where $F), 0), 2)']);
end $$;

-- 504 Stock and sales -------------------------------------------------------------------------------------
-- The stock statement of the user's distributors from @frdt to @todt, for each distributor and item:
-- Opening (stock as on the day before @frdt), Purchase, Sales, Adjustment (the other transactions; only when
-- INVTP has A), Closing (stock as on @todt), Variance (Opening + Purchase - Sales + Adjustment - Closing;
-- when INCLUDEVALIDATION), Value (of the sales; when INCLUDEVALUE). In cases, or in units (bottles) when
-- VALUEQTY is U. INCLUDEPROMOTION: purchases and sales with their free quantity. PURCHASEAS C: purchases dated
-- by their chalan date. VISIBLECOLUMNS: the names of the columns to show, comma-separated (all when none).
-- ROWCOL R: the values of the column group side by side under each column (else each value's columns side by side).
create function prstockandsales(rowgroup text, colgroup varchar default '', whereid varchar default '', frdt varchar default '',
    todt varchar default '', rowcol varchar default '', invtp varchar default '', userid varchar default '',
    qtyvaluerate varchar default '', includevalue varchar default '', includevalidation varchar default '',
    includepromotion varchar default '', purchaseas varchar default '', visiblecolumns varchar default '')
returns refcursor language plpgsql as $$
declare
    fromdate date := coalesce(nullif(btrim(frdt, ' "'), ''), current_date::text)::date;
    todate date := coalesce(nullif(btrim(todt, ' "'), ''), current_date::text)::date;
    free text := case when fnanalysisflag(includepromotion) then ' + freequantity' else '' end;
    purchasedate text := case when upper(trim(coalesce(purchaseas, ''))) like 'C%' then 'coalesce(chalandate, voucherdate)' else 'voucherdate' end;
    unit text := case when upper(trim(coalesce(qtyvaluerate, ''))) = 'U' then '' else ' / s.bottlepercase' end;
    visible text[] := (select array_agg(upper(trim(x))) from unnest(string_to_array(coalesce(visiblecolumns, ''), ',')) x where trim(x) <> '');
    names text[] := '{}';
    measures text[] := '{}';
    shown record;
begin
    for shown in
        select * from (values
            ('Opening', 's.opening', true), ('Purchase', 's.purchase', true), ('Sales', 's.sales', true),
            ('Adjustment', 's.adjustment', upper(coalesce(invtp, '')) like '%A%'), ('Closing', 's.closing', true),
            ('Variance', 's.opening + s.purchase - s.sales + s.adjustment - s.closing', fnanalysisflag(includevalidation)),
            ('Value', 's.salevalue', fnanalysisflag(includevalue))) c(name, quantity, asked)
    loop
        if shown.asked and (visible is null or upper(shown.name) = any(visible)) then
            names := names || shown.name::text;
            measures := measures || format('round(coalesce(sum((%s)%s) filter (where $F), 0), 2)', shown.quantity,
                                           case when shown.name = 'Value' then '' else unit end);
        end if;
    end loop;
    return fnanalysiscrosstab('stockandsales',
        format($q$
            with pairs as (
                select distributorid, itemid from stock where stockdate <= %2$L
                union select distributorid, itemid from purchases where %5$s >= %1$L and %5$s < %2$L::date + 1
                union select distributorid, itemid from sales where voucherdate >= %1$L and voucherdate < %2$L::date + 1
                union select distributorid, itemid from othertransaction where voucherdate >= %1$L and voucherdate < %2$L::date + 1
            )
            select %3$s,
                coalesce((select t.quantity from stock t where t.distributorid = stock.distributorid and t.itemid = stock.itemid and t.stockdate < %1$L
                          order by t.stockdate desc limit 1), 0) as opening,
                coalesce((select sum(salequantity%6$s) from purchases t where t.distributorid = stock.distributorid and t.itemid = stock.itemid
                          and %5$s >= %1$L and %5$s < %2$L::date + 1), 0) as purchase,
                coalesce((select sum(salequantity%6$s) from sales t where t.distributorid = stock.distributorid and t.itemid = stock.itemid
                          and voucherdate >= %1$L and voucherdate < %2$L::date + 1), 0) as sales,
                coalesce((select sum(salequantity) from othertransaction t where t.distributorid = stock.distributorid and t.itemid = stock.itemid
                          and voucherdate >= %1$L and voucherdate < %2$L::date + 1), 0) as adjustment,
                coalesce((select t.quantity from stock t where t.distributorid = stock.distributorid and t.itemid = stock.itemid and t.stockdate <= %2$L
                          order by t.stockdate desc limit 1), 0) as closing,
                coalesce((select sum(salequantity * prst) from sales t where t.distributorid = stock.distributorid and t.itemid = stock.itemid
                          and voucherdate >= %1$L and voucherdate < %2$L::date + 1), 0) as salevalue
            from pairs stock left join vw_analysisitem pitem on pitem.itemid = stock.itemid
            left join vw_analysisdistributor pdistributor on pdistributor.distributorid = stock.distributorid
            where stock.distributorid in (select distributorid from fnuserdistributors(%4$L)) and (%7$s)$q$,
            fromdate, todate, fnanalysisstockgroups('stock'), prstockandsales.userid, purchasedate, free, fnanalysiswhere(whereid)),
        array['zone', 'area', 'distributor', 'brand', 'itemtype', 'item'],
        rowgroup, colgroup, names, measures, upper(trim(coalesce(rowcol, ''))) = 'R');
end $$;

-- 505 Target vs achievement -------------------------------------------------------------------------------
-- The monthly brand targets of @UserId and every user under them (only those whose area lies under @AreaId,
-- when given) for the months from @frdt to @todt, against their achievement: the sales from @frdt to @todt
-- to the customers that each of them serves (narrowed by the where clause, which names the lines of the
-- sales base). TARGETON V: in value (else in cases); TARGETASPER D: each month's target pro rata to its days
-- from @frdt to @todt (else the whole month's); ROWCOL as in 504. Columns Target, Achievement, Ach %.
create function prtargetvsachievement(rowgroup text, colgroup varchar default '', whereid varchar default '', frdt varchar default '',
    todt varchar default '', rowcol varchar default '', targeton varchar default '', targetasper varchar default '',
    userid varchar default '', areaid varchar default '')
returns refcursor language plpgsql as $$
declare
    fromdate date := coalesce(nullif(btrim(frdt, ' "'), ''), date_trunc('month', current_date)::date::text)::date;
    todate date := coalesce(nullif(btrim(todt, ' "'), ''), current_date::text)::date;
    invalue boolean := upper(trim(coalesce(targeton, ''))) like 'V%';
    users text := format('(select u.id from usermaster u where u.id in (select usercode from fngetuserchildren(%L))%s)', prtargetvsachievement.userid,
                         case when trim(coalesce(areaid, '')) <> '' then format(' and u.areaid in (select areacode from fngetareachildren(%L))', trim(areaid)) else '' end);
begin
    return fnanalysiscrosstab('targetvsachievement',
        format($q$
            select u.id as salesmanid, u.name as salesman, coalesce(u.areaid, '') as areaid, coalesce(a.name, '') as area,
                   coalesce(z.zoneid, '') as zoneid, coalesce(z.zone, '') as zone, t.brandid, t.brand, t.monthid, t.month, t.target, t.achievement
            from (
                select t.userid, t.brandid, coalesce(b.name, t.brandid) as brand, to_char(t.targetmonth, 'YYYYMM') as monthid, to_char(t.targetmonth, 'Mon-YYYY') as month,
                       %4$s * case when %5$s then (least(%2$L::date, (t.targetmonth + interval '1 month' - interval '1 day')::date) - greatest(%1$L::date, t.targetmonth) + 1)::numeric
                                                  / extract(day from t.targetmonth + interval '1 month' - interval '1 day')::numeric else 1 end as target,
                       0 as achievement
                from targets t left join subgroupmaster b on b.id = t.brandid
                where t.userid in %3$s and t.targetmonth >= date_trunc('month', %1$L::date) and t.targetmonth <= %2$L::date
                union all
                select c.userid, l.brandid, l.brand, l.monthid, l.month, 0, %6$s
                from (%7$s) l join customerdivisionsalesman c on c.customerid = l.customerid
                where c.userid in %3$s
            ) t join usermaster u on u.id = t.userid left join subgroupmaster a on a.id = u.areaid left join vw_customerareatree z on z.areaid = u.areaid$q$,
            fromdate, todate, users, case when invalue then 't.targetvalue' else 't.targetcases' end,
            (upper(trim(coalesce(targetasper, ''))) = 'D')::text,
            case when invalue then 'l.value' else 'l.quantity / l.bottlepercase' end,
            fnanalysislines(format('(select * from sales where voucherdate >= %L and voucherdate < %L::date + 1)', fromdate, todate), 'sales', fnanalysiswhere(whereid))),
        array['salesman', 'area', 'zone', 'brand', 'month'],
        rowgroup, colgroup, array['Target', 'Achievement', 'Ach %'],
        array['round(coalesce(sum(s.target) filter (where $F), 0), 2)', 'round(coalesce(sum(s.achievement) filter (where $F), 0), 2)',
              'round(sum(s.achievement) filter (where $F) * 100 / nullif(sum(s.target) filter (where $F), 0), 2)'],
        upper(trim(coalesce(rowcol, ''))) = 'R');
end $$;
